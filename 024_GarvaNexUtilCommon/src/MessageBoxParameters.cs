/*
 * Message box settings: title, text, buttons, and an optional progress bar with a cancellation
 * source and an async action that reports integer progress.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace GarvaNex.UtilCommon;

public class MessageBoxParameters
{
    public string Title { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;    
    public ObservableCollection<MessageBoxButton> Buttons { get; set; } = new();
    public bool IsProgressBar { get; set; }
    /// <summary>
    /// Upper bound of the progress range, 100 unless set.
    /// </summary>
    public int MaxValueProgressBar { get; set; } = 100;
    public CancellationTokenSource? Cancellation { get; set; }
    public Func<IProgress<int>, Task>? ExecuteAction;    
}
