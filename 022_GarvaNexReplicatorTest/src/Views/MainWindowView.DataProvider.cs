/*
 * Code-behind for the main window: on load it finds provider assemblies, then on request loads the
 * selected one, reads changes between two calendar dates and hands them, sorted by time, to the
 * view model. A one-second dispatcher timer drives auto mode: while fetched data is shown it
 * counts down a lifetime, and at zero Clear empties the view model and, if auto mode is on,
 * fetches again. The mode flags, the countdown and one cancellation source are shared by all
 * handlers; each fetch or mode switch cancels the source and replaces it. The timer is stopped
 * during a fetch and restarted in its finally block.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Logging;
using Avalonia.Threading;
using GarvaNex.ReplicatorTest.Models;
using GarvaNex.ReplicatorTest.Services;
using GarvaNex.ReplicatorTest.ViewModels;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Services;
using GarvaNex.Common.Models;
using Logger = Avalonia.Logging.Logger;

namespace GarvaNex.ReplicatorTest.Views;

public partial class MainWindowView
{
    private readonly DispatcherTimer _timerTick;
    /// <summary>
    /// Set when an auto fetch returns no rows or on unpausing; while it is false, auto-pause stops
    /// the timer on the next tick.
    /// </summary>
    private bool _isDataRetry;
    private bool _isDataShow;
    /// <summary>
    /// Ticks left before shown data is cleared; it only counts down while data is shown in auto
    /// mode.
    /// </summary>
    private int _timeOfLive;
    private bool _isAutoMode;
    /// <summary>
    /// Default means no remembered start date, so GetDataProvider leaves CalendarFrom alone.
    /// </summary>
    private DateTime _lastDateFrom;
    private DateTime _dateFrom;
    private DateTime _dateTo;
    /// <summary>
    /// Read once at construction and only seeds the checkbox; each fetch reads the checkbox
    /// instead.
    /// </summary>
    private readonly bool _replicateWithCardsOnly = Convert.ToBoolean(Configuration.GetValue("ReplicateWithCardsOnly"));
    private CancellationTokenSource _cancellationTokenSource = new();
    /// <summary>
    /// Countdown lengths in one-second ticks: 10 after a fetch, 3 when an auto fetch returned
    /// nothing, so empty results are retried sooner.
    /// </summary>
    private readonly int _timeOfShow = 10;
    private readonly int _timeOfRetry = 3;

    public MainWindowView()
    {
        InitializeComponent();
        Loaded += MainWindowView_Loaded;

        _timerTick = new DispatcherTimer(DispatcherPriority.Render);
        _timerTick.Tick += TimerTick;
        _timerTick.Interval = TimeSpan.FromMilliseconds(1000);
    }

    /// <summary>
    /// Providers are listed before the timer starts, so the first tick already sees the list
    /// filled.
    /// </summary>
    private async void MainWindowView_Loaded(object? sender, RoutedEventArgs e)
    {
        await FindDataProviderDll();

        ReplicateWithCardsOnly.IsChecked = _replicateWithCardsOnly;

        _timerTick.Start();

        CalendarFrom.SelectedDate = DateTime.Now;
        CalendarTo.SelectedDate = DateTime.Now;
    }

    private async void TimerTick(object? sender, EventArgs e)
    {
        // Pauses after a fetch that had rows; the countdown below still runs once on this tick.
        if (AutoPauseBox.IsChecked == true && _isAutoMode && _isDataRetry == false)
        {
            _timerTick.Stop();
            PauseButton.IsChecked = true;
        }

        // Example: after a fetch with rows, _timeOfLive is 10; each tick shows "Clear (9)", "Clear
        // (8)" and so on, and at 0 Clear runs, which refetches in auto mode.
        if (_isDataShow && _isAutoMode)
        {
            _timeOfLive--;
            ClearButton.Content = $"Clear ({_timeOfLive})";

            if (_timeOfLive <= 0)
                await Clear();
        }
        else
        {
            ClearButton.Content = $"Clear";
        }
    }

    /// <summary>
    /// Each assembly is loaded and kept only if its first IDataProvider type can be instantiated;
    /// its list name is the last dot-separated part of the file name, so "A.B.Sql.dll" becomes
    /// "Sql".
    /// </summary>
    public async Task FindDataProviderDll()
    {
        var dlls = AssembliesService.GetAssemblies(null, "GarvaNex");

        if (DataContext is not MainWindowViewModel vm)
            return;

        foreach (var dll in dlls)
        {
            try
            {
                var type = Assembly.LoadFrom(dll).GetTypes().FirstOrDefault(t => t.GetInterfaces().Contains(typeof(IDataProvider)));

                if (type != null && Activator.CreateInstance(type) is IDataProvider)
                    vm.DllCollection.Add(Path.GetFileNameWithoutExtension(dll).Split(".").Last());
            }
            catch (Exception ex)
            {
                // A failing assembly is reported and logged, and the loop moves on to the next
                // one.
                await Dialogs.ShowMessageBoxWindow("Error", $"ERROR: Create DataProvider Instance: {(ex.InnerException != null ? ex.InnerException.Message : ex.Message)}", exception: ex);
                Logger.Sink?.Log(Avalonia.Logging.LogEventLevel.Error, "ReplicatorTest", ex, $"Create DataProvider Instance: {(ex.InnerException != null ? ex.InnerException.Message : ex.Message)}");
            }
        }

        if (vm.DllCollection.Any())
            DllList.SelectedIndex = 0;
    }

    /// <summary>
    /// A calendar with no selected date keeps the previously used date; false is returned only if
    /// reading the dates throws.
    /// </summary>
    public async Task<bool> GetDatesPeriod()
    {
        try
        {
            if (CalendarFrom.SelectedDate != null)
                _dateFrom = (DateTime)CalendarFrom.SelectedDate;
            if (CalendarTo.SelectedDate != null)
                _dateTo = (DateTime)CalendarTo.SelectedDate;
        }
        catch (Exception ex)
        {
            Logger.Sink?.Log(Avalonia.Logging.LogEventLevel.Error, "ReplicatorTest", ex, $"Invalid input! {ex.Message}");
            await Dialogs.ShowMessageBoxWindow("Error", $"ERROR: Invalid input! {ex.Message}", exception: ex);
            return false;
        }

        return true;
    }

    public void ResetLastDateFrom()
    {
        _lastDateFrom = default;
    }

    public async Task GetDataProvider()
    {
        _timerTick.Stop();
        try
        {
            // Cancel first so view-model work from the previous fetch gets a cancelled token
            // before the new source is used.
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();

            if (DataContext is not MainWindowViewModel vm)
                return;

            if (await GetDatesPeriod() == false)
            {
                _isDataShow = false;
                _isAutoMode = false;
                AutoButton.IsChecked = false;

                // Auto mode is already off here, so Clear does not call back into this method.
                await Clear();

                return;
            }

            // This return, like the others, still passes through finally and restarts the timer.
            if (DllList.SelectedValue is not string dll)
                return;

            var replicateWithCardsOnly = ReplicateWithCardsOnly.IsChecked == true;
            // A new provider instance is made on every fetch; First throws if the assembly has no
            // IDataProvider type, and the catch below reports it.
            var dataProviderInstance = Activator.CreateInstance(AssembliesService.LoadAssembly(dll).GetTypes().First(t => t.GetInterfaces().Contains(typeof(IDataProvider)))) as IDataProvider;

            if (dataProviderInstance == null)
                return;

            var changes = dataProviderInstance.GetChanges(_dateFrom, _dateTo);

            // Sorted oldest change first before the view model receives it.
            var data = changes.Select(i => new Data()
            {
                LastChanged = i.LastChanged,
                PersonId = i.personId
            }).OrderBy(c => c.LastChanged).ToList();

            await vm.AddData(data, _cancellationTokenSource.Token);
            await vm.AddInfo(dataProviderInstance, replicateWithCardsOnly, _cancellationTokenSource.Token);

            _timeOfLive = _timeOfShow;
            _isDataShow = true;

            // An empty auto result gets the shorter countdown and the retry flag, so auto-pause
            // does not stop the timer.
            if (_isAutoMode && vm.GetCount() == 0)
            {
                _timeOfLive = _timeOfRetry;
                _isDataRetry = true;
            }

            // In auto mode the next window runs from the remembered start, if any, up to now.
            if (_isAutoMode && _lastDateFrom > default(DateTime))
                CalendarFrom.SelectedDate = _lastDateFrom;
            if (_isAutoMode)
                CalendarTo.SelectedDate = DateTime.Now;
        }
        catch (Exception ex)
        {
            await Dialogs.ShowMessageBoxWindow("Error", $"ERROR: {(ex.InnerException != null ? ex.InnerException.Message : ex.Message)}");
            Logger.Sink?.Log(Avalonia.Logging.LogEventLevel.Error, "ReplicatorTest", ex, ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        }
        finally
        {
            _timerTick.Start();
        }
    }

    /// <summary>
    /// Resets pause and retry state, empties the view model and re-enables buttons; in auto mode it
    /// fetches again.
    /// </summary>
    private async Task Clear()
    {
        PauseButton.IsChecked = false;
        _isDataRetry = false;

        if (DataContext is MainWindowViewModel vm)
            vm.ClearData();

        _isDataShow = false;

        AutoButton.IsEnabled = true;

        if (_isAutoMode == false)
            ManualButton.IsEnabled = true;

        if (_isAutoMode)
            await UpdateAutoMode();
    }

    private async Task UpdateAutoMode()
    {
        await GetDataProvider();
    }

    private async void ClearButton_Click(object? sender, RoutedEventArgs e)
    {
        SetAutoNow();
        await Clear();
    }

    /// <summary>
    /// Unchecking itself makes this toggle act as a one-shot button; auto mode is turned off before
    /// Clear so Clear does not fetch as well.
    /// </summary>
    private async void ManualButton_Checked(object? sender, RoutedEventArgs e)
    {
        _cancellationTokenSource.Cancel();
        _isAutoMode = false;

        SetAutoNow();
        await Clear();

        ManualButton.IsChecked = false;

        await GetDataProvider();
    }

    private async void AutoButton_Checked(object? sender, RoutedEventArgs e)
    {
        _cancellationTokenSource.Cancel();

        SetAutoNow();
        await Clear();

        // Set after Clear, so that Clear does not fetch as well: the one fetch is below.
        _isAutoMode = true;

        // Manual stays disabled while in auto mode.
        ManualButton.IsEnabled = false;

        ResetLastDateFrom();

        await GetDataProvider();
    }

    private async void AutoButton_Unchecked(object? sender, RoutedEventArgs e)
    {
        // Cancelled before the flag changes, so the Clear below only empties the view and does not
        // fetch.
        _cancellationTokenSource.Cancel();
        _isAutoMode = false;

        await Clear();
    }

    private void PauseButton_Checked(object? sender, RoutedEventArgs e)
    {
        _timerTick?.Stop();
    }

    private void PauseButton_Unchecked(object? sender, RoutedEventArgs e)
    {
        // Marks retry so the first tick after resuming is not paused again at once.
        _isDataRetry = true;
        _timerTick?.Start();
    }

    private void SetFromNowButton_Click(object? sender, RoutedEventArgs e)
    {
        CalendarFrom.SelectedDate = DateTime.Now;
    }

    private void SetToNowButton_Click(object? sender, RoutedEventArgs e)
    {
        CalendarTo.SelectedDate = DateTime.Now;
    }

    /// <summary>
    /// Moves either end of the period to now only when its checkbox asks for it.
    /// </summary>
    private void SetAutoNow()
    {
        if (SetFromNowBox.IsChecked == true)
            CalendarFrom.SelectedDate = DateTime.Now;
        if (SetToNowBox.IsChecked == true)
            CalendarTo.SelectedDate = DateTime.Now;
    }
}
