using System.Collections.ObjectModel;
using GarvaNex.RecognitionTest.Models;

namespace GarvaNex.RecognitionTest.ViewModels;

public class MainWindowViewModel
{
    /// <summary>
    /// Names of the face recognition plug-ins found beside the program.
    /// </summary>
    public ObservableCollection<string> DllCollection { get; } = [];

    /// <summary>
    /// Recognition events received since Event start.
    /// </summary>
    public ObservableCollection<EventLog> EventLogCollection { get; } = [];
}
