/*
 * Starts the Avalonia desktop application with platform detection, the Inter font, NLog logging
 * and ReactiveUI. If startup or the run loop throws, it logs the exception at fatal level and
 * shows a modal error box. It then pumps the UI dispatcher until the box closes and rethrows the
 * exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using GarvaNex.UtilCommon.Services;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using Avalonia.Controls;
using Avalonia.Logging;

namespace GarvaNex.ReplicatorTest;

class Program
{
    // Initialization code. Don't use any Avalonia, third-party APIs or any
    // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
    // yet and stuff might break.
    [STAThread]
    public static void Main(string[] args)
    {
        // The handler is registered before Avalonia starts, so exceptions that reach the AppDomain
        // from any thread are routed to it.
        AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;
        try
        {
            BuildAvaloniaApp()
                .StartWithClassicDesktopLifetime(args);
        }
        catch (Exception ex)
        {
            using (var cts = new CancellationTokenSource())
            {
                // The continuation runs on the captured synchronization context, so the loop below
                // is cancelled once the message box has closed.
                ShowError(ex).ContinueWith(_ => cts.Cancel(),
                    TaskScheduler.FromCurrentSynchronizationContext());

                // Pumps UI messages so the error window can render and take input until the token
                // is cancelled.
                Dispatcher.UIThread.MainLoop(cts.Token);
            }

            // A bare throw keeps the original stack trace, so the process still ends with the
            // startup exception.
            throw;
        }
    }

    public static async Task ShowError(Exception e)
    {
        // The log entry also records the stack trace and inner exception, which the dialog leaves
        // out.
        Avalonia.Logging.Logger.Sink?.Log(LogEventLevel.Fatal, "ReplicatorTest", null,
            $"{e.Message}\n\nEXCEPTION: {e.StackTrace} {e.InnerException}");
        var error = $"An unexpected error has occurred. The application will be closed.\nERROR: {e.Message}";
        await MessageBoxManager
            .GetMessageBoxStandard("Error",
                error,
                ButtonEnum.Ok, Icon.None, WindowStartupLocation.CenterScreen)
            .ShowWindowAsync();
    }

    private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
    {
        _ = (Exception)args.ExceptionObject;
    }

    // Avalonia configuration, don't remove; also used by visual designer.
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .UseNLog()
            .UseReactiveUI();
}
