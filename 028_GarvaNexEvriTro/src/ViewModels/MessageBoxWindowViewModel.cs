/*
 * Backs the message box window. It copies the title, message, buttons and progress settings from
 * MessageBoxParameters and attaches commands to the OK and Cancel buttons. It tells the view to
 * close through the CloseSuccess and CloseCancel callbacks. In progress mode, StartProgress runs
 * the supplied action with an IProgress<int> that updates ProgressValue. The box closes as success
 * when the action finishes and as cancelled when the action is cancelled. A Cancel click first
 * cancels the shared CancellationTokenSource, so an action that watches that token can stop.
 */
using Avalonia.Controls;
using ReactiveUI;
using GarvaNex.UtilCommon;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using GarvaNex.UtilCommon.Interfaces;
 
namespace GarvaNex.EvriTro.ViewModels
{
    public class MessageBoxWindowViewModel : ICloseWindow, INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<MessageBoxButton> Buttons { get; } = new ObservableCollection<MessageBoxButton>();

        public string Title { get; } = string.Empty;


        public string Message { get; set; } = string.Empty;


        /// <summary>
        /// Визуально закрывает окно по нажатию кнопки 'OK'.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ButtonClickCommand { get; set; }

        /// <summary>
        /// Визуально закрывает окно.
        /// </summary>
        public Action CloseSuccess { get; set; }

        /// <summary>
        /// Визуально закрывает окно.
        /// </summary>
        public Action CloseCancel { get; set; }


        /// <summary>
        /// Обновляет состояние вью.
        /// </summary>
        public Action? Update { get; set; }


        public bool IsProgressBar { get; set; }

        /// <summary>
        /// Starts at 100, but the parameters constructor overwrites it, and Dialogs passes 0 unless
        /// a maximum is given.
        /// </summary>
        private int _maxValueProgressBar = 100;
        public int MaxValueProgressBar
        {
            get => _maxValueProgressBar;
            set
            {
                _maxValueProgressBar = value;
                OnPropertyChanged();
            }
        }

        private int _progressValue;
        public int ProgressValue
        {
            get => _progressValue;
            set
            {
                _progressValue = value;
                OnPropertyChanged();
            }
        }

        public CancellationTokenSource? Cancellation { get; set; }

        public Func<IProgress<int>, Task>? ExecuteAction { get; set; }


        /// <summary>
        /// Raises PropertyChanged with the calling member's name; MaxValueProgressBar and
        /// ProgressValue use it to notify the view.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        public MessageBoxWindowViewModel()
        {
        }

        public MessageBoxWindowViewModel(MessageBoxParameters parameters) : this()
        {

            // Buttons takes the caller's collection itself instead of filling the one it was
            // initialized with.
            Buttons = parameters.Buttons;
            Title = parameters.Title;
            Message = parameters.Message;
            IsProgressBar = parameters.IsProgressBar;
            ButtonClickCommand = ReactiveCommand.Create(OkButtonClick);
            MaxValueProgressBar = parameters.MaxValueProgressBar;
            ExecuteAction = parameters.ExecuteAction;
            Cancellation = parameters.Cancellation;

            // Commands are attached by exact button name. "OK" closes as success, "Cancel" cancels
            // and closes as cancelled, and any other name gets no command here.
            foreach (var btn in parameters.Buttons)
            {
                switch (btn.Name)
                {
                    case "OK":
                        btn.ButtonClickCommand = ReactiveCommand.Create(OkButtonClick);
                        break;
                    case "Cancel":
                        btn.ButtonClickCommand = ReactiveCommand.Create(CancelButtonClick);
                        break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Запускает индикатор прогресса вызова "<see cref="ExecuteAction"/>"
        /// </summary>
        public async void StartProgress()
        {
            // откладывание запуска, чтобы не дедлочить рисование окна. !Не использовать Task.Delay или WaitAsync.
            await Task.Yield();

            // Runs only when the box was opened with a progress bar and an action. Otherwise the
            // window stays open until a button closes it. An action that fails closes it as
            // cancelled.
            if (IsProgressBar && ExecuteAction != null)
            {
                try
                {
                    await RunTaskWithProgress(ExecuteAction);
                }
                catch (Exception ex)
                {
                    Avalonia.Logging.Logger.Sink?.Log(Avalonia.Logging.LogEventLevel.Error, "EvriTro", ex, ex.Message);
                    CloseCancel?.Invoke();
                }
            }
        }


        public async Task RunTaskWithProgress(Func<IProgress<int>, Task> executeAction)
        {
            // Progress<T> captures the synchronization context where it is created. When this runs
            // on the UI thread, each report sets ProgressValue and calls Update on that thread.
            var progress = new Progress<int>(
                value =>
                {
                    ProgressValue = value;
                    Update?.Invoke();
                }
            );

            try
            {
                // ConfigureAwait(true) resumes on the captured context, so the close callbacks
                // below run on the caller's thread.
                await executeAction(progress).ConfigureAwait(true);
            }
            catch (OperationCanceledException)
            {
                // Only cancellation is caught here; other exceptions propagate to the caller,
                // and neither close action runs here.
                CloseCancel?.Invoke();
                return;
            }

            // Reached only when the action completes without throwing.
            CloseSuccess?.Invoke();
        }

        public void OkButtonClick()
        {
            CloseSuccess?.Invoke();
        }


        public void CancelButtonClick()
        {
            // Cancelling before closing lets a running action that observes this token stop. With
            // no token source, only the window closes.
            Cancellation?.Cancel();
            CloseCancel?.Invoke();
        }
    }
}
