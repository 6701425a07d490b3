/*
 * Drives a networked display terminal through the IDisplay interface by passing the terminal's IP
 * address to helper functions. Screen size and compression method version are read from
 * configuration once into static fields shared by every instance.
 */
using System.Threading.Tasks;
using System.Drawing;
using GarvaNex.Common.Constants;
using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Models;
using SkiaSharp;
using GarvaNex.TalleRioCommon;

namespace GarvaNex.Vkv05Terminal
{
    public class Vkv05Terminal : IDisplay
    {
        // static

        private static readonly int displayWidth = Configuration.GetIntValue("DisplayWidth");
        /// <summary>
        /// The values are read during type initialization, so configuration changes take effect
        /// only after the process restarts.
        /// </summary>
        private static readonly int displayHeight = Configuration.GetIntValue("DisplayHeight");
        private static readonly int vkvCompressMethodVersion = Configuration.GetIntValue("VkvCompressMethodVersion");

        // instance

        public async Task ClearScreen(AccessPoint accessPoint)
        {
            await Functions.ClearDisplay(accessPoint.TerminalIP, vkvCompressMethodVersion, displayWidth, displayHeight);
        }

        public async Task ShowMessage(AccessPoint accessPoint, string messageText, PersonInfo person, SKBitmap picture, bool isAccessGranted, int timeout)
        {
            // The bitmap is sent together with the timeout and the configured screen size.
            await Functions.ShowOnDisplay(picture, accessPoint.TerminalIP, timeout, vkvCompressMethodVersion, displayWidth, displayHeight);
        }

        public Size GetScreenSize()
        {
            // The size comes from configuration rather than from the terminal.
            return new Size(displayWidth, displayHeight);
        }
    }
}
