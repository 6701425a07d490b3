/*
 * Starts the Avalonia desktop app with NLog logging and ReactiveUI. If startup or the running app
 * throws out of the lifetime call, the exception is logged as fatal and shown in a modal message
 * box, and then rethrown. The box needs its own dispatcher loop, which runs until the box closes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Logging;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using GarvaNex.UtilCommon.Services;

namespace GarvaNex.EvriTro;

class Program
{
    // Initialization code. Don't use any Avalonia, third-party APIs or any
    // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
    // yet and stuff might break.
    [STAThread]
    public static void Main(string[] args)
    {
        AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;

        try
        {
            BuildAvaloniaApp()
                .StartWithClassicDesktopLifetime(args, null);
        }
        catch (Exception exc)
        {
            using (var src = new CancellationTokenSource())
            {
                // Once the box task finishes, the continuation runs on the current synchronization
                // context and cancels the token, which lets the loop below return.
                ShowError(exc).ContinueWith(t => src.Cancel(), TaskScheduler.FromCurrentSynchronizationContext());
                // Pumps the UI dispatcher by hand so the message box can render and respond after
                // the application lifetime has ended.
                Dispatcher.UIThread.MainLoop(src.Token);
            }
            // A bare rethrow keeps the original stack trace, so the process still ends with the
            // startup exception.
            throw;
        }
    }

    public static async Task ShowError(Exception e)
    {
        // Sink may be null when logging is not set up, and then the log call is skipped.
        Logger.Sink?.Log(LogEventLevel.Fatal, "ReplicatorTest", null,
            $"{e.Message}\n\nEXCEPTION: {e.StackTrace} {e.InnerException}");
        var text = $"An unexpected error has occurred. The application will be closed.\nERROR: {e.Message}";
        // Completes only once the user dismisses the box.
        await MessageBoxManager.GetMessageBoxStandard("Error", text, ButtonEnum.Ok, Icon.None, WindowStartupLocation.CenterScreen).ShowWindowAsync();
    }

    static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
    {
        Exception e = (Exception)args.ExceptionObject;
    }

    // Avalonia configuration, don't remove; also used by visual designer.
    public static AppBuilder BuildAvaloniaApp() 
        => AppBuilder.Configure<App>()
        .UsePlatformDetect()
        .WithInterFont()
        .UseNLog()
        .UseReactiveUI();
}
