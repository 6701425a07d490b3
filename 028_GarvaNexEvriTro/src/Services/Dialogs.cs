/*
 * Opens modal windows and file pickers for the desktop application. Each helper finds its parent
 * through the classic desktop lifetime and uses the last window in its Windows list. The two modal
 * helpers run on the UI thread, place the new window at the owner's position and await ShowDialog;
 * they return false or default when there is no owner. The file helpers return the chosen path as
 * an unescaped string, or null when nothing was picked or the desktop lifetime is absent.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using MsBox.Avalonia;
using ReactiveUI;
using GarvaNex.UtilCommon;
using GarvaNex.EvriTro.ViewModels;
using GarvaNex.EvriTro.Views;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Media;


namespace GarvaNex.EvriTro.Services
{
    public class Dialogs
    {
        /// <summary>
        /// Returns the last listed window of the desktop lifetime. It returns null when the app
        /// does not use that lifetime or has no windows yet, and callers then show nothing.
        /// </summary>
        private static Window? GetOwnerWindow()
        {
            var cdsLifetime = Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            if (cdsLifetime is null)
                return null;

            if (cdsLifetime.Windows.Count <= 0)
                return null;

            return cdsLifetime.Windows[^1];
        }

        public static async Task<bool> ShowMessageBoxWindow(string title,
                                                            string message,
                                                            ObservableCollection<MessageBoxButton>? buttons = null,
                                                            bool IsProgressBar = false,
                                                            int MaxValueProgressBar = 0,
                                                            Func<IProgress<int>, Task>? ExecuteAction = null,
                                                            CancellationTokenSource? cancellation = null,
                                                            Exception exception = null)
        {
            // Stays false when no owner window is found, because the dialog is then never shown.
            bool result = false;

            // The whole build-and-show sequence runs on the UI thread, so this method can be
            // awaited from a background thread.
            await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                var owner = GetOwnerWindow();
                if (owner != null)
                {
                    // When no buttons are given, one default button named "OK" is supplied. The
                    // view model attaches commands only to buttons named exactly "OK" or "Cancel".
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

                    var vm = new MessageBoxWindowViewModel(dialogParameters);
                    var window = new MessageBoxWindowView()
                    {
                        Position = owner.Position,
                        DataContext = vm
                    };

                    // Waits until the dialog closes and takes the boolean it closes with.
                    result = await window.ShowDialog<bool>(owner);
                }
            });

            return result;
        }


        public static async Task<T?> ShowDialogWindow<T>(Window window)
        {
            T? result = default(T?);
            // Returns whatever the window closes with, or default(T) when there is no owner window
            // to attach it to.
            return await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                Window? owner = GetOwnerWindow();

                if (owner != null)
                {
                    window.Position = owner.Position;
                    return await window.ShowDialog<T?>(owner);
                }
                else
                    return result;
            });
        }

        private static string GetMessage(string message, Exception? exception)
        {
            // Appends the stack trace and the inner exception after a blank line. The exception's
            // own Message is not added to the text.
            if (exception != null)
                return string.Format("{0}\n\nEXCEPTION: {1} {2}", message, exception.StackTrace, exception.InnerException);
            else
                return message;
        }


        /// <summary>
        /// Открывает диалоговое окно выбора файла.
        /// </summary>
        public static async Task<string?> DoOpenFileDialogAsync(FilePickerOpenOptions options)
        {

            var cdsLifetime = Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            if (cdsLifetime != null)
            {
                var result = await cdsLifetime.Windows[^1].StorageProvider.OpenFilePickerAsync(options);
                // Only the first selected file is returned, and its URI path is unescaped, so %20
                // becomes a space. An empty selection gives null.
                return result is not null && result.Count >= 1 ? Uri.UnescapeDataString(result[0].Path.AbsolutePath) : null;
            }

            return null;
        }


        /// <summary>
        /// Открывает диалоговое окно предложения сохранить файл.
        /// </summary>
        public static async Task<string?> DoSaveFileDialogAsync(FilePickerSaveOptions options)
        {
            var cdsLifetime = Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            if (cdsLifetime != null)
            {
                var result = await cdsLifetime.Windows[^1].StorageProvider.SaveFilePickerAsync(options);
                return result is null ? null : Uri.UnescapeDataString(result.Path.AbsolutePath);
            }

            return null;
        }
    }
}
