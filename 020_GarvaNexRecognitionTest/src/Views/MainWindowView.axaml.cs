/*
 * Drives a test window for face-recognition plug-ins that are loaded from assemblies at run time.
 * On load it scans assemblies for a type implementing IFaceRecognition, fills the view model's DLL
 * list, seeds the person inputs and shows a bundled test image. Each button reads the selected
 * DllList value, creates a fresh service instance by reflection and calls one method with PersInfo
 * built from the text boxes, the id from IdTextBox and the current Image. Event start and stop
 * subscribe an IRecognitionEvents instance whose callbacks become EventLog rows on the UI thread,
 * and a selected row then feeds person verification.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using MessageBoxButton = GarvaNex.UtilCommon.MessageBoxButton;
using System.Diagnostics.CodeAnalysis;
using GarvaNex.Common.Interfaces;
using SkiaSharp;
using Constants = GarvaNex.UtilCommon.Constants;
using Dialogs = GarvaNex.RecognitionTest.Services.Dialogs;
using AssembliesService = GarvaNex.Common.Services.AssembliesService;
using UtilImageService = GarvaNex.UtilCommon.Services.ImageService;
using ImageService = GarvaNex.RecognitionTest.Services.ImageService;
using GarvaNex.RecognitionTest.Models;
using GarvaNex.RecognitionTest.ViewModels;
using System.Reflection;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.Logging;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Platform;
using Avalonia.Threading;
using Path = System.IO.Path;

namespace GarvaNex.RecognitionTest.Views;

/// <summary>
/// MainWindowView.
/// </summary>
public partial class MainWindowView : Window
{
    /// <summary>
    /// Id of the person last acted on. Most handlers overwrite it from IdTextBox; create sets it
    /// from the id the service returns.
    /// </summary>
    private string PersonId = string.Empty;
    /// <summary>
    /// Person data sent to or received from the service. CreatePerson rebuilds it from the text
    /// boxes, and GetPerson replaces it with the service result.
    /// </summary>
    private PersonInfo PersInfo = new PersonInfo();
    /// <summary>
    /// Photo sent with create and update. It is set from the bundled asset on load, from the file
    /// dialog or from GetPersonPhoto, and set to null by ClearPhoto.
    /// </summary>
    private SKImage Image;
    /// <summary>
    /// Last EventLog row picked in the data grid. VerifyPerson will not run while it is null, and
    /// this class only ever assigns it a row.
    /// </summary>
    private EventLog? SelectedLogRow;
    /// <summary>
    /// True from a successful subscribe-and-Start until the next EventsStop. The start, stop and
    /// DLL-change handlers check it before calling EventsStop.
    /// </summary>
    private bool IsSubscribe;
    /// <summary>
    /// Event source that was started. It is kept in a field so EventsStop can stop and unsubscribe
    /// the same instance that Start ran on.
    /// </summary>
    private IRecognitionEvents RecognitionEventsInstance;

    /// <summary>
    /// MainWindowView.
    /// </summary>
	public MainWindowView()
    {
        InitializeComponent();
        // The DLL scan reads DataContext as MainWindowViewModel and does nothing if it is not
        // there. The setup therefore runs on Loaded rather than in the constructor.
        Loaded += MainWindowView_Loaded;
    }

    /// <summary>
    /// Initialize view. 
    /// </summary>
    private void MainWindowView_Loaded(object? sender, RoutedEventArgs e)
    {
        // Find Dll and set them into interface
        FindIFaceRecognitionDll();

        // Set default values to inputs
        SetTemplateFields();

        // Load test image
        try
        {
            // The test image is an Avalonia asset URI from Constants. A missing asset is turned
            // into an exception so the same catch block reports it.
            var uri = new Uri(Constants.TestImage);
            if (!AssetLoader.Exists(uri))
            {
                throw new FileNotFoundException("Test image not found");
            }

            using (var stream = AssetLoader.Open(uri))
            {
                // Decodes the asset stream into the SKImage held for later create and update
                // calls, then converts it for the preview control.
                Image = SKImage.FromEncodedData(stream);
                this.SubjectPhoto.Source = UtilImageService.ConvertImage(Image);
            }
        }
        catch (Exception ex)
        {
            // Errors go to the window log and, when a sink is configured, to the Avalonia logger.
            // The same pair of calls recurs in every handler below.
            Log(ex.Message);
            Avalonia.Logging.Logger.Sink?.Log(LogEventLevel.Error, "FaceRecognitionTest", ex, ex.Message);
        }
    }

    /// <summary>
    /// Update person in FaceRecognition service.
    /// </summary>
    private async void ButtonUpdate_Click(object? sender, RoutedEventArgs e)
    {
        // The inputs are gathered into PersInfo first, so the update sends what is currently typed
        // together with the current Image.
        CreatePerson();
        PersonId = IdTextBox.Text ?? string.Empty;

        try
        {
            var fr = GetIFaceRecognitionInstance();
            // Null means no DLL is selected or no instance could be created. Any reason has
            // already been logged by GetIFaceRecognitionInstance, so the handler just returns.
            if (fr == null) return;

            var result = await fr.UpdatePerson(PersonId, PersInfo, Image);
            Log($"UpdatePerson: {result}");
            Avalonia.Logging.Logger.Sink?.Log(LogEventLevel.Information, "FaceRecognitionTest", null,
                $"UpdatePerson: {result}");
        }
        catch (Exception ex)
        {
            Log($"UpdatePerson: {ex.Message}");
            Avalonia.Logging.Logger.Sink?.Log(LogEventLevel.Error, "FaceRecognitionTest", ex,
                $"UpdatePerson: {ex.Message}");
        }
    }

    /// <summary>
    /// Delete person from FaceRecognition service.
    /// </summary>
    private void ButtonDelete_Click(object? sender, RoutedEventArgs e)
    {
        PersonId = IdTextBox.Text ?? string.Empty;

        try
        {
            var fr = GetIFaceRecognitionInstance();
            if (fr == null) return;

            // No result from DeletePerson is used; the id that was sent is what gets logged.
            fr.DeletePerson(PersonId);
            Log($"DeletePerson: {PersonId}");
            Avalonia.Logging.Logger.Sink?.Log(LogEventLevel.Information, "FaceRecognitionTest", null,
                $"DeletePerson: {PersonId}");
        }
        catch (Exception ex)
        {
            Log($"DeletePerson: {ex.Message}");
            Avalonia.Logging.Logger.Sink?.Log(LogEventLevel.Error, "FaceRecognitionTest", ex,
                $"DeletePerson: {ex.Message}");
        }
    }

    /// <summary>
    /// Delete all persons from FaceRecognition service.
    /// </summary>
    private async void ButtonDeleteAll_Click(object? sender, RoutedEventArgs e)
    {
        // Two-button confirmation. Only a true result from ShowMessageBoxWindow lets the deletion
        // of all persons go ahead.
        var okButton = new MessageBoxButton { Name = "OK", IsDefault = true };
        var cancelButton = new MessageBoxButton { Name = "Cancel", IsCancel = true };
        var res = await Dialogs.ShowMessageBoxWindow("Warning",
            "All persons will be deleted. Are you sure you want to do this?", new() { okButton, cancelButton });

        if (res)
        {
            try
            {
                var fr = GetIFaceRecognitionInstance();
                if (fr == null) return;

                await fr.DeleteAllPersons();
                Log($"DeleteAllPersons");
                Avalonia.Logging.Logger.Sink?.Log(LogEventLevel.Information, "FaceRecognitionTest", null,
                    $"DeleteAllPersons");
            }
            catch (Exception ex)
            {
                Log($"Delete all persons: {ex.Message}");
                Avalonia.Logging.Logger.Sink?.Log(LogEventLevel.Error, "FaceRecognitionTest", ex,
                    $"Delete all persons: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Get person from FaceRecognition service.
    /// </summary>
    private async void ButtonGetPerson_Click(object? sender, RoutedEventArgs e)
    {
        PersonId = IdTextBox.Text ?? string.Empty;

        try
        {
            var fr = GetIFaceRecognitionInstance();
            if (fr == null) return;

            // The service result replaces PersInfo and is copied into the inputs. On failure the
            // inputs are cleared instead, with the id kept if KeepIdCheckBox is checked.
            PersInfo = await fr.GetPerson(PersonId);

            PersInfoShow();
            Log("GetPerson");
            Avalonia.Logging.Logger.Sink?.Log(LogEventLevel.Information, "FaceRecognitionTest", null, $"GetPerson");
        }
        catch (Exception ex)
        {
            ClearFields();
            Log($"GetPerson: {ex.Message}");
            Avalonia.Logging.Logger.Sink?.Log(LogEventLevel.Error, "FaceRecognitionTest", ex,
                $"GetPerson: {ex.Message}");
        }
    }

    /// <summary>
    /// Get person photo from FaceRecognition service.
    /// </summary>
    private async void ButtonGetPersonPhoto_Click(object? sender, RoutedEventArgs e)
    {
        PersonId = IdTextBox.Text ?? string.Empty;

        try
        {
            var fr = GetIFaceRecognitionInstance();
            if (fr == null) return;

            // The stored photo replaces Image, so a later update or create sends it. If the call
            // fails, ClearPhoto sets Image to null.
            Image = await fr.GetPersonPhoto(PersonId);

            this.SubjectPhoto.Source = UtilImageService.ConvertImage(Image);
            Log("GetPersonPhoto");
            Avalonia.Logging.Logger.Sink?.Log(LogEventLevel.Information, "FaceRecognitionTest", null,
                $"GetPersonPhoto");
        }
        catch (Exception ex)
        {
            ClearPhoto();
            Log($"GetPersonPhoto: {ex.Message}");
            Avalonia.Logging.Logger.Sink?.Log(LogEventLevel.Error, "FaceRecognitionTest", ex,
                $"GetPersonPhoto: {ex.Message}");
        }
    }

    /// <summary>
    /// Create person in FaceRecognition service.
    /// </summary>
    private async void ButtonCreate_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            // This only rebuilds PersInfo from the inputs; the service call below is what
            // registers the person with the current Image.
            CreatePerson();
            var fr = GetIFaceRecognitionInstance();
            if (fr == null) return;

            PersonId = await fr.CreatePerson(PersInfo, Image);
            // The new id is written back to IdTextBox, so later update, get, delete and verify
            // calls target the person just created.
            IdTextBox.Text = PersonId;

            Log($"CreatePerson: {PersonId}");
            Avalonia.Logging.Logger.Sink?.Log(LogEventLevel.Information, "FaceRecognitionTest", null,
                $"CreatePerson: {PersonId}");
        }
        catch (Exception ex)
        {
            Log($"CreatePerson: {ex.Message}");
            Avalonia.Logging.Logger.Sink?.Log(LogEventLevel.Error, "FaceRecognitionTest", ex,
                $"CreatePerson: {ex.Message}");
        }
    }

    /// <summary>
    /// Set default values to inputs.
    /// </summary>
    private void ButtonSetTemplate_Click(object? sender, RoutedEventArgs e)
    {
        SetTemplateFields();
    }

    /// <summary>
    /// Clear photo input.
    /// </summary>
    private void ButtonClearPhoto_Click(object? sender, RoutedEventArgs e)
    {
        ClearPhoto();
    }

    /// <summary>
    /// Verify photo to person in FaceRecognition service.
    /// </summary>
    private async void ButtonVerifyPerson_Click(object? sender, RoutedEventArgs e)
    {
        // Verification needs both a selected event row, whose EventData is sent, and a non-empty
        // person id. Each missing precondition is logged with its own message.
        var personId = IdTextBox.Text;
        if (SelectedLogRow != null)
        {
            if (!string.IsNullOrEmpty(personId))
            {
                try
                {
                    var fr = GetIFaceRecognitionInstance();
                    if (fr == null) return;

                    // The returned value is logged as a similarity figure between the stored
                    // person and the event's face data.
                    var result = await fr.VerifyPerson(personId, SelectedLogRow.EventData);

                    Log($"VerifyPerson: {result} (similarity)");
                    Avalonia.Logging.Logger.Sink?.Log(LogEventLevel.Error, "FaceRecognitionTest", null,
                        $"VerifyPerson: {result} (similarity)");
                }
                catch (Exception ex)
                {
                    Log($"VerifyPerson: {ex.Message}");
                    Avalonia.Logging.Logger.Sink?.Log(LogEventLevel.Error, "FaceRecognitionTest", ex,
                        $"VerifyPerson: {ex.Message}");
                }
            }
            else
            {
                Log("VerifyPerson: Please set person ID!");
                Avalonia.Logging.Logger.Sink?.Log(LogEventLevel.Error, "FaceRecognitionTest", null,
                    "VerifyPerson: Please set person ID!");
            }
        }
        else
        {
            Log("VerifyPerson: No data to process, please run EventStart!");
            Avalonia.Logging.Logger.Sink?.Log(LogEventLevel.Error, "FaceRecognitionTest", null,
                "VerifyPerson: No data to process, please run EventStart!");
        }
    }

    /// <summary>
    /// Clear all inputs.
    /// </summary>
    private void ButtonClearInput_Click(object? sender, RoutedEventArgs e)
    {
        ClearFields();
    }

    /// <summary>
    /// Set image to inputs.
    /// </summary>
    private async void ButtonSetPhoto_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            // Single-file picker for jpg, png and bmp files. It starts in the application's base
            // directory when the storage provider can resolve that path.
            var dialogOptions = new Avalonia.Platform.Storage.FilePickerOpenOptions
            {
                Title = "Set photo",
                AllowMultiple = false,
                SuggestedStartLocation =
                    await StorageProvider.TryGetFolderFromPathAsync(new Uri(Path.Combine(AppDomain.CurrentDomain
                        .BaseDirectory))),
                FileTypeFilter = new[]
                {
                    new Avalonia.Platform.Storage.FilePickerFileType("images")
                    {
                        Patterns = new[] { "*.jpg", "*.png", "*.bmp" }
                    },
                }
            };

            // The picked image replaces both the held Image and the preview.
            Image = await ImageService.OpenImageFileDialog(dialogOptions);

            SubjectPhoto.Source = UtilImageService.ConvertImage(Image);
        }
        catch (Exception ex)
        {
            Log(ex.Message);
            Avalonia.Logging.Logger.Sink?.Log(LogEventLevel.Error, "FaceRecognitionTest", ex, ex.Message);
        }
    }

    /// <summary>
    /// Clear photo to input.
    /// </summary>
    public void ClearPhoto()
    {
        // With Image null, the next create or update sends no photo, and the preview is refreshed
        // from the null image.
        Image = null;
        SubjectPhoto.Source = UtilImageService.ConvertImage(Image);
    }

    /// <summary>
    /// Get instance from assembly.
    /// </summary>
    public IFaceRecognition? GetIFaceRecognitionInstance()
    {
        try
        {
            // Loads the assembly named by the selected DllList value and instantiates the first
            // type implementing IFaceRecognition. A new instance is made on every call, so no
            // service state carries over between button presses.
            if (DllList.SelectedValue is string dll)
            {
                // First throws when no type matches, and CreateInstance throws when the type lacks
                // a usable parameterless constructor or that constructor fails. Each of these
                // cases is logged and yields null.
                var instance = Activator.CreateInstance(AssembliesService.LoadAssembly(dll).GetTypes()
                    .First(t => t.GetInterfaces().Contains(typeof(IFaceRecognition)))) as IFaceRecognition;
                if (instance != null) return instance;
            }
        }
        catch (Exception ex)
        {
            Log($"Create FR Instance: {ex.Message}");
            Avalonia.Logging.Logger.Sink?.Log(LogEventLevel.Error, "FaceRecognitionTest", ex,
                $"Create FR Instance: {ex.Message}");
        }

        return null;
    }

    /// <summary>
    /// Get RecognitionEvents instance from assembly.
    /// </summary>
    public IRecognitionEvents? GetIRecognitionEventsInstance()
    {
        try
        {
            if (DllList.SelectedValue is string dll)
            {
                // Same lookup as for IFaceRecognition, but for the first type implementing
                // IRecognitionEvents in the selected assembly.
                var instance = Activator.CreateInstance(AssembliesService.LoadAssembly(dll).GetTypes()
                    .First(t => t.GetInterfaces().Contains(typeof(IRecognitionEvents)))) as IRecognitionEvents;
                if (instance != null) return instance;
            }
        }
        catch (Exception ex)
        {
            // Uses the inner exception's message when there is one, because a constructor failure
            // inside Activator.CreateInstance arrives wrapped in another exception.
            Log($"Create RecognitionEvents Instance: {(ex.InnerException == null ? ex.Message : ex.InnerException.Message)}");
            Avalonia.Logging.Logger.Sink?.Log(LogEventLevel.Error, "FaceRecognitionTest", ex,
                $"Create RecognitionEvents Instance: {(ex.InnerException == null ? ex.Message : ex.InnerException.Message)}");
        }

        return null;
    }

    /// <summary>
    /// Find IFaceRecognition Dll for combobox.
    /// </summary>
    public void FindIFaceRecognitionDll()
    {
        // найти все подходящие для нас Dll
        var files = AssembliesService.GetAssemblies(null, "GarvaNex");
        // Without the view model there is no DllCollection to fill, so the scan is skipped
        // entirely.
        if (this.DataContext is not MainWindowViewModel viewModel) return;

        // Each candidate file is loaded, searched for an IFaceRecognition type and
        // test-instantiated. A failure on one file is logged and the loop moves on. The stored
        // name is the last dot-separated part of the file name without its extension, so
        // "GarvaNex.Foo.Bar.dll" becomes "Bar".
        foreach (var file in files)
        {
            try
            {
                // если среди них есть нужная нам Dll
                if (Assembly.LoadFrom(file).GetTypes()
                        .FirstOrDefault(t => t.GetInterfaces().Contains(typeof(IFaceRecognition))) is { } type)
                {
                    // проверим, что можно загрузить Dll
                    if (Activator.CreateInstance(type) is IFaceRecognition)
                    {
                        // и добавим ее в нашу коллекцию
                        viewModel.DllCollection.Add(Path.GetFileNameWithoutExtension(file).Split(".").Last());
                    }
                }
            }
            catch (Exception ex)
            {
                Log($"{ex.Message}");
                Avalonia.Logging.Logger.Sink?.Log(LogEventLevel.Error, "FaceRecognitionTest", ex, ex.Message);
            }
        }

        // если есть что помещать в List, поставим первое значение в выпадающем списке
        if (viewModel.DllCollection.Any())
        {
            // Selects the first found DLL so the buttons work without a manual pick.
            this.DllList.SelectedIndex = 0;
        }
    }

    /// <summary>
    /// Log the message to the LogTextBlock field.
    /// </summary>
    public void Log(string str)
    {
        // Appends one line per message; nothing trims the accumulated text.
        LogTextBlock.Text += str + Environment.NewLine;
    }

    /// <summary>
    /// Get all person ids from FaceRecognition service.
    /// </summary>
    private async void ButtonGetAllIds_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            var fr = GetIFaceRecognitionInstance();
            if (fr == null) return;

            // Only the number of returned ids is logged, not the ids themselves.
            var result = await fr.GetAllPersonIds();

            Log($"GetAllPersonIds: returned {result.Count} ids");
            Avalonia.Logging.Logger.Sink?.Log(LogEventLevel.Error, "FaceRecognitionTest", null,
                $"GetAllPersonIds: returned {result.Count} ids");
        }
        catch (Exception ex)
        {
            Log($"GetAllPersonIds: {ex.Message}");
            Avalonia.Logging.Logger.Sink?.Log(LogEventLevel.Error, "FaceRecognitionTest", ex,
                $"GetAllPersonIds: {ex.Message}");
        }
    }

    /// <summary>
    /// Change selected IFace Dll.
    /// </summary>
    private void DllList_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Если была какая то подписка, отменим и очистим.
        if (IsSubscribe)
        {
            // The running subscription belongs to the previously selected assembly, so it is
            // stopped before the switch. The event log is then emptied.
            EventsStop();
        }

        if (this.DataContext is not MainWindowViewModel viewModel) return;
        viewModel.EventLogCollection.Clear();
    }

    /// <summary>
    /// Stop processing.
    /// </summary>
    private void EventStop_Click(object? sender, RoutedEventArgs e)
    {
        if (IsSubscribe)
        {
            // Если потоки есть - стоп.
            EventsStop();
        }
    }

    /// <summary>
    /// Subscribe and start processing.
    /// </summary>
    private void EventStart_Click(object? sender, RoutedEventArgs e)
    {
        // Если потоки есть - стоп.
        if (IsSubscribe)
        {
            // Any previous subscription is torn down first, so at most one event source is
            // subscribed through this window at a time.
            EventsStop();
        }

        // Получим DLL, чтобы проверить.
        if (DllList.SelectedValue is string value)
        {
            Log($"Check: {value}");
            Avalonia.Logging.Logger.Sink?.Log(LogEventLevel.Error, "FaceRecognitionTest", null,
                $"Check: {value}");
        }

        // A new events instance is created from the selected DLL on each start. Null means none
        // could be created, and nothing gets subscribed.
        RecognitionEventsInstance = GetIRecognitionEventsInstance();
        if (RecognitionEventsInstance == null)
        {
            Log("Events are not available!");
            Avalonia.Logging.Logger.Sink?.Log(LogEventLevel.Error, "FaceRecognitionTest", null,
                "Events are not available!");
            return;
        }

        Log("Events available! Awaiting ...");
        Avalonia.Logging.Logger.Sink?.Log(LogEventLevel.Error, "FaceRecognitionTest", null,
            "Events available! Awaiting ...");

        // The handler is attached before Start so events raised right after starting are not
        // missed. IsSubscribe becomes true only if both steps succeed.
        try
        {
            // Подпишемся на события.
            RecognitionEventsInstance.OnRecognitionEvent += RecognitionEvent;
            // Запустим поток для поиска событий.
            RecognitionEventsInstance.Start();
            // Отметим факт подписки.
            IsSubscribe = true;
        }
        catch (Exception ex)
        {
            Log($"Subscribe events: {ex.Message}");
            Avalonia.Logging.Logger.Sink?.Log(LogEventLevel.Error, "FaceRecognitionTest", ex,
                $"Subscribe events: {ex.Message}");
        }
    }

    /// <summary>
    /// EventLog row changed.
    /// </summary>
    private void DataGridFFData_SelectionChanged(object? sender, SelectionChangedEventArgs? e)
    {
        try
        {
            // Only EventLog items are taken. A cleared or non-row selection leaves the previous
            // SelectedLogRow in place.
            if (DataGridFFData.SelectedItem is EventLog row)
            {
                SelectedLogRow = row;
            }
        }
        catch (Exception ex)
        {
            Log($"DataGridFFData_SelectionChanged: {ex.Message}");
            Avalonia.Logging.Logger.Sink?.Log(LogEventLevel.Error, "FaceRecognitionTest", ex,
                $"DataGridFFData_SelectionChanged: {ex.Message}");
        }
    }

    /// <summary>
    /// Stop processing.
    /// </summary>
    private void EventsStop()
    {
        // Returns when no events instance has been created yet, so Stop is never called on null.
        if (RecognitionEventsInstance == null) return;

        RecognitionEventsInstance.Stop();
        // Detaching the handler after Stop means a later Start on a new instance does not leave
        // this instance calling back into the window.
        RecognitionEventsInstance.OnRecognitionEvent -= RecognitionEvent;
        IsSubscribe = false;

        Log("Events stop!");
        Avalonia.Logging.Logger.Sink?.Log(LogEventLevel.Error, "FaceRecognitionTest", null, "Events stop!");
    }

    /// <summary>
    /// Recognition event handler.
    /// </summary>
    private async Task<RecognitionEventData> RecognitionEvent(object sender, RecognitionEventData? e)
    {
        // Builds and posts the log row, then hands the same event data back to the event source as
        // the task result.
        RecognitionEventWrapper(e);
        return await Task.FromResult(e);
    }

    private void RecognitionEventWrapper(RecognitionEventData e)
    {
        // Copies the event's fields into an EventLog row for the grid. The whole event is kept in
        // EventData, which VerifyPerson later sends.
        EventLog row = new EventLog
        {
            CameraId = e.CameraId,
            CameraName = e.CameraName,
            DetectedFaceId = e.DetectedFaceId,
            EventId = e.EventId,
            EventTime = e.EventTime,
            PersonFaceId = e.PersonFaceId,
            PersonId = e.PersonId,
            PersonName = e.PersonName,
            Score = e.Score,
            EventData = e
        };

        try
        {
            // Events may arrive off the UI thread, so the collection and grid are touched only
            // through the dispatcher. Invoke runs the delegate synchronously and returns once the
            // row is added.
            Dispatcher.UIThread.Invoke(() =>
            {
                if (DataContext is not MainWindowViewModel viewModel) return;

                viewModel.EventLogCollection.Add(row);
                // Scrolls to the last EventLog in the grid's items so the newest event stays in
                // view.
                DataGridFFData.ScrollIntoView(DataGridFFData.ItemsSource.OfType<EventLog>().LastOrDefault(), null);
            });
        }
        catch (Exception ex)
        {
            Log($"RecognitionEventWrapper: {ex.Message}");
            Avalonia.Logging.Logger.Sink?.Log(LogEventLevel.Error, "FaceRecognitionTest", ex,
                $"RecognitionEventWrapper: {ex.Message}");
        }
    }

    /// <summary>
    /// Set default values to inputs.
    /// </summary>
    public void SetTemplateFields()
    {
        // Fills sample name and ACS id values and blanks every other person field. IdTextBox is
        // left unchanged.
        this.LastNameTextBox.Text = "Петров";
        this.FirstNameTextBox.Text = "Иван";
        this.MiddleNameTextBox.Text = "Иванович";
        this.AcsPersonIdTextBox.Text = "1234567";
        this.AdditionalDataTextBox.Text = "";
        this.CardFacilityHexTextBox.Text = "";
        this.CardNumberTextBox.Text = "";
        this.CardNumberHexTextBox.Text = "";
        this.DepartmentTextBox.Text = "";
        this.JobTitleTextBox.Text = "";
        this.SSNOTextBox.Text = "";
    }

    /// <summary>
    /// Clear input values.
    /// </summary>
    public void ClearFields()
    {
        LastNameTextBox.Text = "";
        FirstNameTextBox.Text = "";
        MiddleNameTextBox.Text = "";
        AcsPersonIdTextBox.Text = "";
        AdditionalDataTextBox.Text = "";
        CardFacilityHexTextBox.Text = "";
        CardNumberTextBox.Text = "";
        CardNumberHexTextBox.Text = "";
        DepartmentTextBox.Text = "";
        JobTitleTextBox.Text = "";
        SSNOTextBox.Text = "";

        // The id is cleared only when KeepIdCheckBox is explicitly unchecked. A null
        // (indeterminate) state keeps the id, just like checked.
        if (KeepIdCheckBox.IsChecked == false)
        {
            IdTextBox.Text = "";
        }
    }

    /// <summary>
    /// Show PersonInfo to inputs.
    /// </summary>
    public void PersInfoShow()
    {
        // Copies each PersonInfo field shown in the form. IdTextBox is not touched, so it keeps
        // the id that was queried.
        this.AcsPersonIdTextBox.Text = PersInfo.AcsPersonId;
        this.AdditionalDataTextBox.Text = PersInfo.AdditionalData;
        this.CardFacilityHexTextBox.Text = PersInfo.CardFacilityHex;
        this.CardNumberTextBox.Text = PersInfo.CardNumber;
        this.CardNumberHexTextBox.Text = PersInfo.CardNumberHex;
        this.DepartmentTextBox.Text = PersInfo.Department;
        this.FirstNameTextBox.Text = PersInfo.FirstName;
        this.JobTitleTextBox.Text = PersInfo.JobTitle;
        this.LastNameTextBox.Text = PersInfo.LastName;
        this.MiddleNameTextBox.Text = PersInfo.MiddleName;
        this.SSNOTextBox.Text = PersInfo.SSNO;
    }

    /// <summary>
    /// Create new person by PersonInfo.
    /// </summary>
    public void CreatePerson()
    {
        // Null text box values become empty strings, so none of the PersonInfo fields set here are
        // null when sent to the service.
        PersInfo = new PersonInfo
        {
            AcsPersonId = AcsPersonIdTextBox.Text ?? string.Empty,
            AdditionalData = AdditionalDataTextBox.Text ?? string.Empty,
            CardFacilityHex = CardFacilityHexTextBox.Text ?? string.Empty,
            CardNumber = CardNumberTextBox.Text ?? string.Empty,
            CardNumberHex = CardNumberHexTextBox.Text ?? string.Empty,
            Department = DepartmentTextBox.Text ?? string.Empty,
            FirstName = FirstNameTextBox.Text ?? string.Empty,
            JobTitle = JobTitleTextBox.Text ?? string.Empty,
            LastName = LastNameTextBox.Text ?? string.Empty,
            MiddleName = MiddleNameTextBox.Text ?? string.Empty,
            SSNO = SSNOTextBox.Text ?? string.Empty,
        };
    }
}
