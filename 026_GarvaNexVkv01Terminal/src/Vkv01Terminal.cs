/*
 * Drives an access point's terminal display by passing clear and show requests to shared helper
 * functions, addressed by the terminal's IP, along with the configured screen size and compression
 * version.
 */
using System.Drawing;
using System.Threading.Tasks;
using GarvaNex.Common.Constants;
using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Models;
using GarvaNex.TalleRioCommon;
using SkiaSharp;

namespace GarvaNex.Vkv01Terminal
{
    public class Vkv01Terminal : IDisplay
    {
        /// <summary>
        /// These settings are read once, when the type is first used; a non-numeric value makes
        /// int.Parse throw and fails type initialization.
        /// </summary>
        private static readonly int _displayWidth = int.Parse(Configuration.GetValue("DisplayWidth"));
        private static readonly int _displayHeight = int.Parse(Configuration.GetValue("DisplayHeight"));
        private static readonly int vkvCompressMethodVersion = Configuration.GetIntValue("VkvCompressMethodVersion");

        public async Task ClearScreen(AccessPoint accessPoint)
        {
            await Functions.ClearDisplay(accessPoint.TerminalIP, vkvCompressMethodVersion, _displayWidth, _displayHeight);
        }

        public async Task ShowMessage(AccessPoint accessPoint, string messageText, 
            PersonInfo person, SKBitmap picture, bool isAccessGranted, int timeout)
        {
            // The picture goes to the terminal with the timeout.
            await Functions.ShowOnDisplay(picture, accessPoint.TerminalIP, timeout, vkvCompressMethodVersion, _displayWidth, _displayHeight);
        }

        public Size GetScreenSize()
        {
            // Reports the same configured dimensions that are passed to the terminal.
            return new Size(_displayWidth, _displayHeight);
        }
    }
}
