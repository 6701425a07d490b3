/*
 * Starts the Avalonia app on the classic desktop lifetime, the only lifetime for which App opens
 * its main window.
 */
using Avalonia;
using System;

namespace GarvaNex.FaceEmulator
{
    internal class Program
    {
        [STAThread]
        public static void Main(string[] args) => BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

        public static AppBuilder BuildAvaloniaApp()
            => AppBuilder.Configure<App>()
                .UsePlatformDetect()
                .WithInterFont()
                .LogToTrace();
    }
}
