/*
 * Drives the replicator test window on Avalonia's headless platform. On open it lists the data
 * providers, sets the date pickers to today and starts its timer. Every fetch through the Manual
 * or Auto button ends in the licence message box, so rows are fed straight to the view model
 * through AddData (Fetched) and AddInfo. The private timer, its tick handler and its state fields
 * are reached by reflection through TestApp, and ticks are raised by hand.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using GarvaNex.BisAceDataProvider;
using GarvaNex.ReplicatorTest.Models;
using GarvaNex.ReplicatorTest.ViewModels;
using GarvaNex.ReplicatorTest.Views;
using static GarvaNex.DesktopTools.Tests.TestApp;

namespace GarvaNex.DesktopTools.Tests;

/// <summary>
/// 022's window on the headless platform with the three data providers beside it and the SQL Server stand-in
/// (its seed data, stubs/SqlServer/schema.sql) on loopback. The licence stand-in refuses GetChanges.
/// </summary>
public class ReplicatorTestTests
{
    /// <summary>
    /// The text of the box each fetch in these tests ends with.
    /// </summary>
    private const string Licence = "ERROR: License verification error. Module: HtBioBisFeature";

    private readonly MainWindowView _window = Open(new MainWindowView { DataContext = new MainWindowViewModel() });

    private MainWindowViewModel ViewModel => (MainWindowViewModel)_window.DataContext!;

    /// <summary>
    /// The window's private timer, read by reflection so its interval and state can be set and
    /// checked.
    /// </summary>
    private DispatcherTimer Timer => Field<DispatcherTimer>(_window, "_timerTick");

    private T Find<T>(string name) where T : Control => TestApp.Find<T>(_window, name);

    /// <summary>
    /// Gives AddData rows as a fetch would: each person id with LastChanged today at the given
    /// hour, e.g. ("P0001", 9) becomes today 09:00.
    /// </summary>
    private Task Fetched(params (string Id, int Hour)[] people) => ViewModel.AddData(
        people.Select(p => new Data { PersonId = p.Id, LastChanged = DateTime.Today.AddHours(p.Hour) }), CancellationToken.None);

    [AvaloniaFact]
    public void Open_ListsProviders_ManualShowsTheLicenceError()
    {
        Assert.Equal(["BisAceDataProvider", "OnGuardDataProvider", "ParsecDataProvider"], ViewModel.DllCollection);
        Assert.Equal("BisAceDataProvider", Find<ComboBox>("DllList").SelectedValue);
        Assert.Equal(DateTime.Today, Find<CalendarDatePicker>("CalendarFrom").SelectedDate!.Value.Date);
        Assert.True(Timer.IsEnabled);

        // Checking Manual fetches at once; after the error the button is unchecked again and no
        // row is added.
        Find<ToggleButton>("ManualButton").IsChecked = true;
        Assert.Equal(Licence, CloseMessageBox());
        Assert.False(Find<ToggleButton>("ManualButton").IsChecked);
        Assert.Empty(ViewModel.DataCollection);
    }

    [AvaloniaFact]
    public async Task PersonInfoAndPhotoFillTheRows_CardsOnlyDropsThoseWithout()
    {
        // What GetDataProvider does past GetChanges: P0001 has a card and a photo, P0002 neither, P0003 is a
        // visitor the provider gives no info for.
        await Fetched(("P0001", 9), ("P0002", 11), ("P0003", 10));
        // A provider made here and handed to AddInfo directly, apart from the window's selected
        // one.
        var provider = new BisAceDataProvider.BisAceDataProvider();
        await ViewModel.AddInfo(provider, false, CancellationToken.None);

        // Newest change first: P0002 at 11, P0003 at 10, P0001 at 9.
        Assert.Equal(["P0002", "P0003", "P0001"], ViewModel.DataCollection.Select(d => d.PersonId));
        var ivan = ViewModel.DataCollection[2];
        // P0001's photo is 8 pixels wide.
        Assert.Equal(("Petrov", "16146547", 8), (ivan.LastName, ivan.CardNumber, (int)ivan.Image!.Size.Width));
        // P0002 gets a name but no photo; P0003, with no info, keeps a null last name.
        Assert.Equal(("Smirnova", null), (ViewModel.DataCollection[0].LastName, ViewModel.DataCollection[0].Image));
        Assert.Null(ViewModel.DataCollection[1].LastName);
        // The grid shows the same three rows.
        Assert.Equal(3, Find<DataGrid>("DataGrid").ItemsSource!.Cast<object>().Count());

        // With cards only, P0002, which has no card, is dropped; P0003 stays even though it has no
        // info.
        await ViewModel.AddInfo(provider, true, CancellationToken.None);
        Assert.Equal(["P0003", "P0001"], ViewModel.DataCollection.Select(d => d.PersonId));
    }

    [AvaloniaFact]
    public async Task Auto_CountsDown_AutoPauses_RefetchesAtZero_NowAndClear()
    {
        // The ticks are driven by hand.
        Timer.Interval = TimeSpan.FromHours(1);
        var manual = Find<ToggleButton>("ManualButton");
        var pause = Find<ToggleButton>("PauseButton");
        var clear = Find<Button>("ClearButton");

        // Checking Auto fetches once at once, hence one licence box, and Manual is disabled while
        // Auto is on.
        Find<ToggleButton>("AutoButton").IsChecked = true;
        Assert.Equal(Licence, CloseMessageBox());
        // One fetch, so one message box.
        Assert.Same(_window, Top());
        Assert.False(manual.IsEnabled);

        // As after a fetch that showed data: the countdown runs, and auto pause stops it at once.
        await Fetched(("P0001", 9));
        // Mimics the state after a fetch that showed data, with two ticks to live.
        SetField(_window, "_isDataShow", true);
        SetField(_window, "_timeOfLive", 2);
        // One tick counts 2 down to 1, shown as "Clear (1)"; auto pause checks Pause, which stops
        // the timer.
        Call(_window, "TimerTick", null, EventArgs.Empty);
        Assert.Equal((true, false, "Clear (1)"), (pause.IsChecked, Timer.IsEnabled, clear.Content));
        // Unchecking Pause restarts the timer.
        pause.IsChecked = false;
        Assert.True(Timer.IsEnabled);
        // The tick that reaches zero fetches again: the licence box, and the rows are gone.
        Call(_window, "TimerTick", null, EventArgs.Empty);
        Assert.Equal(Licence, CloseMessageBox());
        Assert.Empty(ViewModel.DataCollection);
        // With nothing shown, the next tick sets the caption back to "Clear".
        Call(_window, "TimerTick", null, EventArgs.Empty);
        Assert.Equal("Clear", clear.Content);

        var from = Find<CalendarDatePicker>("CalendarFrom");
        var to = Find<CalendarDatePicker>("CalendarTo");
        from.SelectedDate = to.SelectedDate = DateTime.Today.AddDays(-3);
        // Both pickers are moved three days back first, so From being today proves SetFromNow set
        // it.
        Find<Button>("SetFromNowButton").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.Equal(DateTime.Today, from.SelectedDate!.Value.Date);

        // Turning Auto off enables Manual again.
        Find<ToggleButton>("AutoButton").IsChecked = false;
        Assert.True(manual.IsEnabled);
        await Fetched(("P0001", 9));
        // With SetToNow checked, Clear also moves To to today as it empties the rows.
        Find<CheckBox>("SetToNowBox").IsChecked = true;
        Click(_window, "Clear");
        Assert.Equal(DateTime.Today, to.SelectedDate!.Value.Date);
        Assert.Empty(ViewModel.DataCollection);
    }
}
