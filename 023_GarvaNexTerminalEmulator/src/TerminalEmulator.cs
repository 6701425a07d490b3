using GarvaNex.Common.Constants;
using GarvaNex.Common.Interfaces;
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;

namespace GarvaNex.TerminalEmulator
{
    public class TerminalEmulator : IDisplay
    {
        /// <summary>
        /// Clearing does nothing because pictures go to a file, not a screen.
        /// </summary>
        public async Task ClearScreen(AccessPoint accessPoint)
        {
            await Task.CompletedTask;
        }

        public Size GetScreenSize()
        {
            return new Size(640, 960);
        }

        public async Task ShowMessage(AccessPoint accessPoint, string messageText, PersonInfo person, SKBitmap picture, bool isAccessGranted, int timeout)
        {
            // Every call writes the same display.png, so only the latest picture is kept.
            // Create truncates the existing file, so no bytes of a longer old picture remain.
            using var stream = File.Create(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "display.png"));
            picture.Encode(SKEncodedImageFormat.Png, 100).SaveTo(stream);
            await Task.CompletedTask;
        }
    }
}
