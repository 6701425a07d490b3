// Stand-in for the message box library (MsBox.Avalonia), served only for Avalonia 12: the standard
// box is a plain Avalonia window with the text and an OK button.
using Avalonia.Controls;
using Avalonia.Layout;
using MsBox.Avalonia.Enums;

namespace MsBox.Avalonia
{
    public static class MessageBoxManager
    {
        public static MessageBoxStandard GetMessageBoxStandard(string title, string text,
            ButtonEnum @enum = ButtonEnum.Ok, Icon icon = Icon.None,
            WindowStartupLocation windowStartupLocation = WindowStartupLocation.CenterScreen)
        {
            return new MessageBoxStandard(title, text, windowStartupLocation);
        }
    }

    public class MessageBoxStandard
    {
        private readonly Window _window;

        public MessageBoxStandard(string title, string text, WindowStartupLocation windowStartupLocation)
        {
            var button = new Button { Content = "OK", IsDefault = true, HorizontalAlignment = HorizontalAlignment.Right };
            _window = new Window
            {
                Title = title,
                Width = 400,
                SizeToContent = SizeToContent.Height,
                CanResize = false,
                WindowStartupLocation = windowStartupLocation,
                Content = new StackPanel
                {
                    Margin = new(10),
                    Spacing = 10,
                    Children =
                    {
                        new SelectableTextBlock { Text = text, TextWrapping = global::Avalonia.Media.TextWrapping.Wrap },
                        button
                    }
                }
            };
            button.Click += (_, _) => _window.Close();
        }

        /// <summary>
        /// Shows the box; the task ends when it is closed.
        /// </summary>
        public Task ShowWindowAsync()
        {
            var closed = new TaskCompletionSource();
            _window.Closed += (_, _) => closed.TrySetResult();
            _window.Show();
            return closed.Task;
        }
    }
}
