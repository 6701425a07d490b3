/*
 * Starts the Avalonia desktop application and handles a failure during startup or the run loop. On
 * failure it logs the exception, shows an error message box, and keeps the UI dispatcher running
 * until the box is closed. It then rethrows the exception.
 */
using Avalonia;
using Avalonia.ReactiveUI;
using System;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using GarvaNex.UtilCommon.Services;
using Avalonia.Threading;
using System.Threading.Tasks;
using System.Threading;

namespace GarvaNex.RecognitionTest
{
    class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;
            try
            {
                BuildAvaloniaApp()
                .StartWithClassicDesktopLifetime(args);
            }
            catch (Exception ex)
            {
                using (var cancellationTokenSource = new CancellationTokenSource())
                {
                    // When the message box task finishes, this continuation cancels the token on
                    // the current synchronization context, which ends the MainLoop below.
                    _ = ShowError(ex).ContinueWith(t =>
                    {
                        cancellationTokenSource.Cancel();
                    }, TaskScheduler.FromCurrentSynchronizationContext());

                    // The message box needs a running dispatcher loop to be shown and answered,
                    // because the application lifetime has already ended.
                    Dispatcher.UIThread.MainLoop(cancellationTokenSource.Token);
                }
                // The rethrow keeps the original stack trace once the user has dismissed the box.
                throw;
            }
        }

        public static async Task ShowError(Exception e)
        {
            // If no log sink is configured, Sink is null and nothing is logged.
            Avalonia.Logging.Logger.Sink?.Log(Avalonia.Logging.LogEventLevel.Fatal, "FaceRecognitionTest", null, $"{e.Message}\n\nEXCEPTION: {e.StackTrace} {e.InnerException}");

            var text = $"An unexpected error has occurred. The application will be closed.\nERROR: {e.Message}";

            await MessageBoxManager
                .GetMessageBoxStandard("Error", text, ButtonEnum.Ok, Icon.None)
                .ShowWindowAsync();
        }

        private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
        }

        public static AppBuilder BuildAvaloniaApp()
            => AppBuilder.Configure<App>()
                .UsePlatformDetect()
                .WithInterFont()
                .UseNLog()
                .UseReactiveUI();
    }
}
