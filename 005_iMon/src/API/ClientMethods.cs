/*
 * Holds a client-side method name as a string equal to its field name.
 */
namespace iMon.API
{
    public static class ClientMethods
    {
        public static string GetMonitoringData = nameof(GetMonitoringData);
    }
}
