/*
 * Request URL templates whose {0} slot String.Format fills with a terminal's IP.
 */
namespace GarvaNex.LunaFastTerminal
{
    public static class Constants
    {
        public const string CapabilitiesUrl = "http://{0}/ISAPI/AccessControl/RemoteControl/door/capabilities";
        public const string DoorUrl = "http://{0}/ISAPI/AccessControl/RemoteControl/door/1";
    }
}
