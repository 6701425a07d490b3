/*
 * Drives the recognition test window on Avalonia's headless platform. Each test opens its own main
 * window and view model, finds controls by name and presses buttons by their caption;
 * TestApp.Click runs the dispatcher's pending jobs after each press, so the next assert sees the
 * result. The tests cover three areas: the plug-in list and the form buttons, the person buttons
 * that call the selected plug-in and write to the log box, and events sent by a WebSocket server
 * emulator that fill the event grid. The event test waits on the emulator's client count and the
 * grid's collection with Until.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using GarvaNex.FaceEmulator.Services;
using GarvaNex.RecognitionTest.Models;
using GarvaNex.RecognitionTest.ViewModels;
using GarvaNex.RecognitionTest.Views;
using SkiaSharp;
using static GarvaNex.DesktopTools.Tests.TestApp;

namespace GarvaNex.DesktopTools.Tests;

/// <summary>
/// 020's window on the headless platform with 012 (the face recognition emulator) beside it.
/// </summary>
public class RecognitionTestTests
{
    /// <summary>
    /// xUnit makes a new class instance for each test, so each test gets a fresh window and view
    /// model. Open shows the window and runs pending jobs and a render tick, so bindings and the
    /// prefilled form are in place before the first assert.
    /// </summary>
    private readonly MainWindowView _window = Open(new MainWindowView { DataContext = new MainWindowViewModel() });

    private MainWindowViewModel ViewModel => (MainWindowViewModel)_window.DataContext!;

    /// <summary>
    /// The log is a TextBox despite its name; null text is read as empty so Contains and EndsWith
    /// can be used on it.
    /// </summary>
    private string Log => Find<TextBox>(_window, "LogTextBlock").Text ?? "";

    private TextBox Box(string name) => Find<TextBox>(_window, name);

    /// <summary>
    /// Image is Avalonia's control here, so Source is an Avalonia bitmap and its Size is in pixels.
    /// </summary>
    private Image Photo => Find<Image>(_window, "SubjectPhoto");

    [AvaloniaFact]
    public void Open_ListsPluginAndFillsForm_ButtonsClearAndSetIt()
    {
        // VisirRecognition is built beside it too, but cannot be made without its settings, so it is left out.
        Assert.Equal(["FaceRecognitionEmulator", "Luna3Recognition", "Luna5Recognition"], ViewModel.DllCollection);
        Assert.Equal("FaceRecognitionEmulator", Find<ComboBox>(_window, "DllList").SelectedValue);
        // On open the form holds a sample person and a photo 200 pixels wide.
        Assert.Equal(("Петров", "Иван", "1234567"), (Box("LastNameTextBox").Text, Box("FirstNameTextBox").Text, Box("AcsPersonIdTextBox").Text));
        Assert.Equal(200, Photo.Source!.Size.Width);

        // KeepIdCheckBox starts checked, as the first Clear input shows: names and ACS id are
        // emptied but the typed Id stays. Once it is unchecked, the Id is emptied too.
        Box("IdTextBox").Text = "id";
        Click(_window, "Clear input");
        Assert.Equal(("", "", "id"), (Box("LastNameTextBox").Text, Box("AcsPersonIdTextBox").Text, Box("IdTextBox").Text));
        Find<CheckBox>(_window, "KeepIdCheckBox").IsChecked = false;
        Click(_window, "Clear input");
        Assert.Equal("", Box("IdTextBox").Text);
        // Set template refills the form, the middle name included.
        Click(_window, "Set template");
        Assert.Equal("Иванович", Box("MiddleNameTextBox").Text);

        Click(_window, "Clear photo");
        Assert.Null(Photo.Source);
        // TestApp's storage proxy answers OpenFilePickerAsync with this one file, or with an empty
        // list when PickedFile is null. It is reset in finally so later tests get no file.
        PickedFile = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():N}.png");
        try
        {
            // A 30×40 PNG, so the asserted size shows the picked file was loaded in place of the
            // 200-wide sample.
            using (var bitmap = new SKBitmap(30, 40))
            using (var file = File.Create(PickedFile))
                bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
            Click(_window, "Set photo...");
            Assert.Equal((30, 40), ((int)Photo.Source!.Size.Width, (int)Photo.Source.Size.Height));
        }
        finally
        {
            File.Delete(PickedFile);
            PickedFile = null;
        }
    }

    [AvaloniaFact]
    public void PersonButtons_CallThePlugin_DeleteAllAfterConfirm()
    {
        // Create writes a new GUID into the Id box and logs it.
        Click(_window, "Create");
        var id = Box("IdTextBox").Text!;
        Assert.True(Guid.TryParse(id, out _));
        Assert.Contains($"CreatePerson: {id}", Log);

        // Each press takes a new instance of the plug-in, and the emulator keeps its people in the instance.
        Click(_window, "Update");
        Assert.Contains("UpdatePerson: False", Log);
        Click(_window, "GetPerson");
        Assert.Contains("GetPerson\n", Log);
        // GetPerson on a fresh instance finds nobody, so the last name stays empty while the Id
        // box keeps the created id; GetAllIds likewise reports 0.
        Assert.Equal(("", id), (Box("LastNameTextBox").Text ?? "", Box("IdTextBox").Text));
        Click(_window, "Clear photo");
        // The photo was cleared first, so a non-null source here comes from the plug-in's answer.
        Click(_window, "GetPersonPhoto");
        Assert.NotNull(Photo.Source);
        Click(_window, "GetAllIds");
        Assert.Contains("GetAllPersonIds: returned 0 ids", Log);
        Click(_window, "Delete");
        Assert.Contains($"DeletePerson: {id}", Log);

        Click(_window, "Delete All");
        // CloseMessageBox returns the box's text and asserts the box closed; Cancel leaves nothing
        // deleted.
        Assert.Equal("All persons will be deleted. Are you sure you want to do this?", CloseMessageBox("Cancel"));
        Assert.DoesNotContain("DeleteAllPersons", Log);
        Click(_window, "Delete All");
        // The default OK confirms, and only then is the call logged.
        CloseMessageBox();
        Assert.Contains("DeleteAllPersons", Log);
    }

    [AvaloniaFact]
    public async Task Events_FillGrid_VerifySelectedRow_StopOnPluginChange()
    {
        // A server run by this test; SocketsCountChanged keeps the number of connected clients, so
        // Until can wait for the plug-in to connect or drop. Until polls 100 times at 100 ms,
        // running jobs each time, then asserts.
        var server = new WebSocketServerEmulator();
        int clients = 0;
        server.SocketsCountChanged += (_, count) => clients = count;
        server.Start();
        try
        {
            // No events have come in before Event start, so VerifyPerson refuses.
            Click(_window, "VerifyPerson");
            Assert.Contains("VerifyPerson: No data to process, please run EventStart!", Log);

            Click(_window, "Event start");
            Assert.Contains("Check: FaceRecognitionEmulator\nEvents available! Awaiting ...", Log);
            await Until(() => clients == 1);
            // Sends camera "Gate", person "42" and score 0.9; the row arrives asynchronously,
            // hence the wait.
            server.SendMessage("Gate", "42", 0.9);
            await Until(() => ViewModel.EventLogCollection.Count == 1);
            var row = ViewModel.EventLogCollection[0];
            Assert.Equal(("Gate", "42", 0.9), (row.CameraName, row.PersonId, row.Score));
            // The row's EventId is the very object held in its EventData.
            Assert.Same(row.EventData.EventId, row.EventId);

            // With a row selected, an empty Id is refused, and Id 42 gets a similarity of 0 from
            // the plug-in.
            Find<DataGrid>(_window, "DataGridFFData").SelectedItem = row;
            Box("IdTextBox").Text = "";
            Click(_window, "VerifyPerson");
            Assert.Contains("VerifyPerson: Please set person ID!", Log);
            Box("IdTextBox").Text = "42";
            Click(_window, "VerifyPerson");
            Assert.Contains("VerifyPerson: 0 (similarity)", Log);

            Click(_window, "Event stop");
            Assert.EndsWith("Events stop!\n", Log);
            // Event stop closes the plug-in's connection, taking the count back to 0.
            await Until(() => clients == 0);

            Click(_window, "Event start");
            await Until(() => clients == 1);
            // Clearing the plug-in selection stops running events and empties the grid; Event
            // start then finds no plug-in and reports events unavailable.
            Find<ComboBox>(_window, "DllList").SelectedIndex = -1;
            Assert.Empty(ViewModel.EventLogCollection);
            Assert.EndsWith("Events stop!\n", Log);
            Click(_window, "Event start");
            Assert.EndsWith("Events are not available!\n", Log);
        }
        finally
        {
            // Stops the server even when an assert fails.
            server.Stop();
        }
    }
}
