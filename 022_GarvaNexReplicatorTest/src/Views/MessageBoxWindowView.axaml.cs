/*
 * Shows a message-box dialog that the view model closes: on load the window subscribes to the view
 * model's success and cancel events, which close it with result true or false, and on close it
 * unsubscribes.
 */
using Avalonia.Controls;
using GarvaNex.UtilCommon.Interfaces;
using System;

namespace GarvaNex.ReplicatorTest.Views
{
    public partial class MessageBoxWindowView : Window
    {
        public MessageBoxWindowView()
        {
            InitializeComponent();
        }

        private void MessageBoxWindowView_Closed(object sender, EventArgs e)
        {
            if (DataContext is ICloseWindow vmClose)
            {
                // Removing the handlers stops the view model from keeping a reference to the
                // closed window.
                vmClose.CloseSuccess -= OnCloseSuccess;
                vmClose.CloseCancel -= OnCloseCancel;
            }
        }

        private void MessageBoxWindowView_Loaded(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (DataContext is ICloseWindow vmClose)
            {
                vmClose.CloseSuccess += OnCloseSuccess;
                vmClose.CloseCancel += OnCloseCancel;
            }
        }

        private void OnCloseSuccess()
        {
            // The true result reaches whoever awaits the dialog.
            Close(true);
        }

        private void OnCloseCancel()
        {
            Close(false);
        }
    }
}
