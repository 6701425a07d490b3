/*
 * Shows access results on a terminal by sending an XML PUT to its door remote-control endpoint.
 * ShowMessage maps a known message key to configured text and a door command: open for the welcome
 * and person-info keys, close for the rest. Unknown keys send nothing. ClearScreen and
 * GetScreenSize fill out the display interface without contacting the device.
 */
using GarvaNex.Common;
using GarvaNex.Common.Constants;
using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Models;
using SkiaSharp;
using System.Drawing;

namespace GarvaNex.LunaFastTerminal
{
    public class LunaFastTerminal : IDisplay
    {
        /// <summary>
        /// Built once when the instance is created. The keys are the exact messageText values
        /// ShowMessage acts on, compared case-sensitively, and each value is the configured text
        /// shown for that key.
        /// </summary>
        private readonly Dictionary<string,string> _messages = new Dictionary<string, string>
        {
            {"Welcome", Configuration.GetValue("WelcomeMessage")},
            {"persinfo", Configuration.GetValue("PersonInfoMessage")},
            {"Face not recognized", Configuration.GetValue("FaceNotRecognizedMessage")},
            {"Card not found", Configuration.GetValue("CardNotFoundMessage")},
            {"Verification failed", Configuration.GetValue("VerificationFailedMessage")},
            {"Access denied", Configuration.GetValue("AccessDeniedMessage")},
        };

        public async Task ShowMessage(AccessPoint accessPoint, string messageText, PersonInfo? person, SKBitmap picture, bool isAccessGranted, int timeout)
        {
            string doorUrl = String.Format(Constants.DoorUrl, accessPoint.TerminalIP);

            if (_messages.ContainsKey (messageText))
            {

                string message = _messages[messageText];
                // Example: "Access denied" gives cmd close with the AccessDeniedMessage text,
                // while "persinfo" gives cmd open with the PersonInfoMessage text.
                string cmd = (messageText == "Welcome" || messageText == "persinfo") ? "open": "close";

                string xml = $@"<?xml version=""1.0"" encoding=""utf-8""?><RemoteControlDoor><cmd>{cmd}</cmd><selfDefineInfo>{message}</selfDefineInfo></RemoteControlDoor>";

                // Parsed on every call, so a value that is not an integer makes int.Parse throw
                // before any request is sent.
                int requestTimeoutMs = int.Parse(Configuration.GetValue("RequestTimeoutMs"));
                // Not wrapped in try, so any exception from MakeRequest reaches the caller, and
                // ShowMessage completes only after the request does.
                await Functions.MakeRequest
                    (
                        HttpMethod.Put, 
                        doorUrl, 
                        null, 
                        "application/xml",
                        xml, 
                        requestTimeoutMs,
                        Configuration.GetValue("Username"),
                        Configuration.GetValue("Password")
                    );
            }
        }

        public async Task ClearScreen(AccessPoint accessPoint)
        {
            await Task.CompletedTask;
        }

        public Size GetScreenSize()
        {
            return new Size(0, 0);
        }
    }
}
