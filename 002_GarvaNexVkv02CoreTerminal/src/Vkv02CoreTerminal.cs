/*
 * Drives a networked display terminal through the IDisplay contract, passing each call to shared
 * display functions with the terminal's IP plus a screen size and compression version read once
 * from configuration.
 */
using System.Drawing;
using System.Threading.Tasks;
using GarvaNex.Common.Constants;
using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Models;
using SkiaSharp;

namespace GarvaNex.Vkv02CoreTerminal;

public class Vkv02CoreTerminal : IDisplay
{
    /// <summary>
    /// Read when the type is first used; a non-numeric setting makes int.Parse throw, which
    /// surfaces as a TypeInitializationException on any member access.
    /// </summary>
    private static readonly int displayWidth = int.Parse(Configuration.GetValue("DisplayWidth"));
    private static readonly int displayHeight = int.Parse(Configuration.GetValue("DisplayHeight"));

    private static readonly int vkvCompressMethodVersion =
        Configuration.GetIntValue("VkvCompressMethodVersion");

    public async Task ClearScreen(AccessPoint accessPoint)
    {
        await TalleRioCommon.Functions.ClearDisplay(
            accessPoint.TerminalIP, vkvCompressMethodVersion,
            displayWidth, displayHeight);
    }

    public async Task ShowMessage(AccessPoint accessPoint,
        string messageText,
        PersonInfo person,
        SKBitmap picture,
        bool isAccessGranted,
        int timeout)
    {
        await TalleRioCommon.Functions.ShowOnDisplay(
            picture, accessPoint.TerminalIP,
            timeout, vkvCompressMethodVersion,
            displayWidth, displayHeight);
    }
    
    /// <summary>
    /// Reports the configured size, the same dimensions sent with every clear and show call.
    /// </summary>
    public Size GetScreenSize()
    {
        return new Size(displayWidth, displayHeight);
    }
}
