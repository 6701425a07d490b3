/*
 * Shows a modal message box over the app's last open window and returns the window's bool result.
 * The work is moved onto the UI thread through the dispatcher. The caller's parameters (title,
 * message, buttons, optional progress bar with an action to run, and a cancellation source) are
 * packed into a MessageBoxParameters for a new MessageBoxWindowViewModel. An exception, when
 * given, adds its stack trace and inner exception to the message. When there is no owner window,
 * no dialog is shown and the result stays false.
 */
using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using GarvaNex.UtilCommon;
using GarvaNex.ReplicatorTest.ViewModels;
using GarvaNex.ReplicatorTest.Views;

namespace GarvaNex.ReplicatorTest.Services;

public class Dialogs
{
    /// <summary>
    /// The last open window becomes the owner; null outside a classic desktop lifetime or with no
    /// window open.
    /// </summary>
    private static Window? GetOwnerWindow()
    {
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime cdsLifetime)
            return null;

        return cdsLifetime.Windows.Count > 0 ? cdsLifetime.Windows[^1] : null;
    }

    /// <summary>
    /// Returns the dialog's result, or false when there is no owner window. Without buttons, a
    /// single default OK button is used.
    /// </summary>
    public static async Task<bool> ShowMessageBoxWindow(string title,
                                                        string message,
                                                        ObservableCollection<MessageBoxButton>? buttons = null,
                                                        bool IsProgressBar = false,
                                                        int MaxValueProgressBar = 0,
                                                        Func<IProgress<int>, Task>? ExecuteAction = null,
                                                        CancellationTokenSource? cancellation = null,
                                                        Exception? exception = null)
    {
        bool result = false;

        // Awaiting InvokeAsync with an async callback waits until the dialog has closed, so result
        // holds the window's answer by the time it is returned.
        await Dispatcher.UIThread.InvokeAsync(async () =>
        {
            var owner = GetOwnerWindow();
            if (owner != null)
            {
                var dialogParameters = new MessageBoxParameters()
                {
                    Title = title,
                    Message = GetMessage(message, exception),
                    Buttons = buttons ?? new ObservableCollection<MessageBoxButton>()
                    {
                        new MessageBoxButton()
                        {
                            Name = "OK",
                            IsDefault = true,
                        }
                    },
                    IsProgressBar = IsProgressBar,
                    MaxValueProgressBar = MaxValueProgressBar,
                    ExecuteAction = ExecuteAction,
                    Cancellation = cancellation,
                };

                // The dialog opens with its top-left corner at the owner's position rather than
                // centred.
                var window = new MessageBoxWindowView()
                {
                    Position = owner.Position,
                    DataContext = new MessageBoxWindowViewModel(dialogParameters)
                };

                result = await window.ShowDialog<bool>(owner);
            }
        });

        return result;
    }

    private static string GetMessage(string message, Exception? exception)
    {
        // Only the stack trace and the inner exception are appended, not exception.Message; a null
        // inner exception formats as empty text.
        if (exception != null)
            return string.Format("{0}\n\nEXCEPTION: {1} {2}", message, exception.StackTrace, exception.InnerException);
        else
            return message;
    }
}
