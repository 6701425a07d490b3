/*
 * Window code-behind that runs a WebSocket server emulator and pushes messages to its clients from
 * buttons, from a typed line, or on a repeating timer that reads a list of lines. On load it fills
 * the list with four default lines and starts the server. Each line is split on commas into id,
 * value and log id; the value is parsed as an invariant-culture double and passed to SendMessage.
 * The client-count label follows the server's SocketsCountChanged event.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using GarvaNex.FaceEmulator.Services;
using System;
using System.Globalization;
using System.Timers;
using Timer = System.Timers.Timer;

namespace GarvaNex.FaceEmulator.Views
{
    public partial class MainWindowView : Window
    {
        private readonly WebSocketServerEmulator _server = new WebSocketServerEmulator();
        private Timer? _autosendTimer;

        public MainWindowView()
        {
            InitializeComponent();

            Loaded += MainWindowView_Loaded;

            _server.SocketsCountChanged += Server_SocketsCountChanged;
        }

        private void Server_SocketsCountChanged(object? sender, int count)
        {
            // Invoke marshals the label update onto the UI thread, where Avalonia controls must be
            // touched.
            Dispatcher.UIThread.Invoke(() => ClientsCount.Content = $"Clients: {count}");
        }

        private void MainWindowView_Loaded(object? sender, RoutedEventArgs e)
        {
            // Adds four lines, "Camera1, 0.9, 10" through "Camera4, 0.9, 10"; the trailing newline
            // leaves an empty last entry that the timer's split yields and then skips.
            for (int i = 1; i < 5; i++)
            {
                ListEventParams.Text += $"Camera{i}, 0.9, 10\n";
            }
            _server.Start();
        }

        private void StartButton_Click(object? sender, RoutedEventArgs e)
        {
            _server.Start();
        }

        private void StopButton_Click(object? sender, RoutedEventArgs e)
        {
            _server.Stop();
        }

        private void SendCam1Button_Click(object? sender, RoutedEventArgs e)
        {
            _server.SendMessage("cam1", "20145", 0.9);
        }

        private void SendCam2Button_Click(object? sender, RoutedEventArgs e)
        {
            _server.SendMessage("cam2", "20146", 0.9);
        }

        private void ButtonSendEvent_Click(object? sender, RoutedEventArgs e)
        {
            if (EventParamsText?.Text == null)
                return;

            string[] splitted = EventParamsText.Text.Split(',');
            // Input with any other number of comma-separated parts is ignored. For example, "cam1,
            // 0.9, 20145" splits into three parts.
            if (splitted.Length == 3)
            {
                // NumberStyles.Float accepts the leading space in " 0.9". If parsing fails, simVal
                // stays 0 and is still sent.
                double.TryParse(splitted[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double simVal);
                string logId = splitted[2];
                string send_id = splitted[0];

                _server.SendMessage(send_id, logId, simVal);
            }
        }

        public void AutoSendCheckBox_CheckedChanged(object? sender, RoutedEventArgs e)
        {
            if (AutoSendCheckBox.IsChecked == true)
            {
                InitTimer();
            }
            else
            {
                if (_autosendTimer != null)
                {
                    _autosendTimer.Stop();
                    _autosendTimer.Enabled = false;
                    _autosendTimer = null;
                }
            }
        }

        private void InitTimer()
        {
            int interval = 1000;
            // Empty, non-numeric or non-positive text keeps the 1000 ms default. For example,
            // "250" gives 250 ms and "-5" gives 1000.
            if (AutoSendInterval != null && !string.IsNullOrEmpty(AutoSendInterval.Text))
            {
                if (!int.TryParse(AutoSendInterval.Text, out interval) || interval <= 0)
                {
                    interval = 1000;
                }
            }
            _autosendTimer = new Timer
            {
                Interval = interval,
                AutoReset = true,
                Enabled = true,
            };
            _autosendTimer.Elapsed += AutoSendTimer_Elapsed;
            _autosendTimer.Start();

        }

        private void AutoSendTimer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            // Elapsed fires on a thread-pool thread, so the TextBox is read through the
            // dispatcher, which blocks until the UI thread returns the lines.
            string[]? data = Dispatcher.UIThread.Invoke(() => { return ListEventParams.Text?.Split('\n'); });
            if (data == null || data.Length == 0)
            {
                return;
            }

            foreach (string line in data)
            {
                string[] splitted = line.Split(',');
                if (splitted.Length == 3)
                {
                    _ = double.TryParse(splitted[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double simVal);
                    string logId = splitted[2];
                    string send_id = splitted[0];

                    _server.SendMessage(send_id, logId, simVal);
                }
            }
        }
    }
}
