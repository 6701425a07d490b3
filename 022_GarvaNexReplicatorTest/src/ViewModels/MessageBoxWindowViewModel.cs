/*
 * Drives a message box that can also run a long task with a progress bar. The constructor copies
 * MessageBoxParameters and binds the buttons named OK and Cancel to the two close handlers. In
 * progress mode, StartProgress runs ExecuteAction with a reporter that updates ProgressValue and
 * calls Update. When the task completes it calls CloseSuccess, and when it is cancelled it calls
 * CloseCancel. The close and update callbacks are plain delegates, and null ones are skipped.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive;
using System.Runtime.CompilerServices;
using ReactiveUI;
using GarvaNex.UtilCommon;
using GarvaNex.UtilCommon.Interfaces;

namespace GarvaNex.ReplicatorTest.ViewModels;

public class MessageBoxWindowViewModel : ICloseWindow, INotifyPropertyChanged
{
    /// <summary>
    /// Assigned only by the parameter constructor; with the parameterless one it stays null.
    /// </summary>
    public ReactiveCommand<Unit, Unit> ButtonClickCommand { get; set; }
	
    public ObservableCollection<MessageBoxButton> Buttons { get; } = [];
    
    public string Title { get; } = string.Empty;
    
    public string Message { get; set; } = string.Empty;
    
    public Action? CloseSuccess { get; set; }
    
    public Action? CloseCancel { get; set; }
    
    public Action? Update { get; set; }
    
    public event PropertyChangedEventHandler? PropertyChanged;
    
    public bool IsProgressBar { get; set; }
    
    private int _maxValueProgressBar = 100;
    
    public int MaxValueProgressBar
    {
        get => _maxValueProgressBar;
        set
        {
            _maxValueProgressBar = value;
            OnPropertyChanged(nameof(MaxValueProgressBar));
        }
    }

    private int _progressValue;

    public int ProgressValue
    {
        get => _progressValue;
        set
        {
            _progressValue = value;
            OnPropertyChanged(nameof(ProgressValue));
        }
    }
    
    public CancellationTokenSource? Cancellation { get; set; }
    
    public Func<IProgress<int>, Task>? ExecuteAction { get; set; }

    public MessageBoxWindowViewModel() {}
	
    public MessageBoxWindowViewModel(MessageBoxParameters parameters) : this()
    {
        // Takes the parameters' collection instance itself, so the buttons whose commands are set
        // below are the same objects the view shows.
        Buttons = parameters.Buttons;
        Title = parameters.Title;
        Message = parameters.Message;
        IsProgressBar = parameters.IsProgressBar;
        ButtonClickCommand = ReactiveCommand.Create(OkButtonClick);
        MaxValueProgressBar = parameters.MaxValueProgressBar;
        ExecuteAction = parameters.ExecuteAction;
        Cancellation = parameters.Cancellation;
        // Names must match "OK" or "Cancel" exactly; any other button keeps whatever command it
        // already had.
        foreach (var button in parameters.Buttons)
        {
            switch (button.Name)
            {
                case "OK":
                    button.ButtonClickCommand = ReactiveCommand.Create(OkButtonClick);
                    break;
                case "Cancel":
                    button.ButtonClickCommand = ReactiveCommand.Create(CancelButtonClick);
                    break;
            }
        }
    }

    /// <summary>
    /// Being async void, an exception other than cancellation that escapes RunTaskWithProgress is
    /// not returned to the caller as a Task.
    /// </summary>
    public async void StartProgress()
    {
        // Hands control back to the caller before the work starts, so StartProgress returns
        // without running any of the task synchronously.
        await Task.Yield();
        if (IsProgressBar && ExecuteAction != null)
        {
            await RunTaskWithProgress(ExecuteAction);
        }
    }
	
    public async Task RunTaskWithProgress(Func<IProgress<int>, Task> executeAction)
    {
        // Progress<int> posts reports to the synchronization context captured here, so
        // ProgressValue and Update run on that context.
        var progressReporter = new Progress<int>(value =>
        {
            ProgressValue = value;
            Update?.Invoke();
        });
        try
        {
            // ConfigureAwait(true) resumes on the captured context, so the close callbacks below
            // run there too.
            await executeAction(progressReporter).ConfigureAwait(true);
        }
        catch (OperationCanceledException)
        {
            // Only cancellation is handled here; any other exception skips both callbacks and
            // propagates.
            CloseCancel?.Invoke();
            return;
        }
        CloseSuccess?.Invoke();
    }
	
    public void OkButtonClick()
    {
        CloseSuccess?.Invoke();
    }
	
    public void CancelButtonClick()
    {
        // Cancelling the shared token lets an ExecuteAction that watches it stop as well as
        // closing the dialog.
        Cancellation?.Cancel();
        CloseCancel?.Invoke();
    }
    
    protected void OnPropertyChanged([CallerMemberName] string? name = null)
    {
        PropertyChanged?.Invoke(this, new(name));
    }
}
