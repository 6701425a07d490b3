/*
 * Holds server-side method names as strings equal to their field names.
 */
namespace iMon.API
{
    public static class ServerMethods
    {
        public static string Ping = nameof(Ping);
        public static string SendMonitoringData = nameof(SendMonitoringData);
    }
}
