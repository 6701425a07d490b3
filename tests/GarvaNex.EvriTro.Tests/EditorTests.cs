/*
 * Drives the EvriTro template editor through its windows on the headless platform, as a user
 * would: buttons, dialogs, mouse drags, key presses and file pickers whose answer is set in
 * Files.Next. Each test gets its own temporary directory for the templates and PNGs it writes, and
 * Dispose removes it. The tests read the main window's private Containers list by reflection and
 * check each box's corners and Parameters string. That string, as the asserts show, runs text;
 * font; size; weight; underline flag; another field; colour as red|green|blue. The last test takes
 * a saved template into the Watcher's TallerioTemplate and checks the rendered screen.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using GarvaNex.Common.Interfaces;
using GarvaNex.EvriTro.Services;
using GarvaNex.EvriTro.ViewModels;
using GarvaNex.EvriTro.Views;
using GarvaNex.Watcher.Services;
using Newtonsoft.Json;
using SkiaSharp;
using static GarvaNex.EvriTro.Tests.TestApp;
using Container = GarvaNex.EvriTro.Models.Container;

namespace GarvaNex.EvriTro.Tests;

/// <summary>
/// The editor's jobs, driven through its windows as a user does: buttons, dialogs, mouse, file pickers.
/// </summary>
public sealed class EditorTests : IDisposable
{
    /// <summary>
    /// CreateTempSubdirectory makes a unique directory, so tests cannot overwrite each other's
    /// files.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("evritro").FullName;

    /// <summary>
    /// xUnit calls Dispose after each test; true removes the files written there as well.
    /// </summary>
    public void Dispose() => Directory.Delete(_dir, true);

    private string WriteFile(string name, string text)
    {
        var path = Path.Combine(_dir, name);
        File.WriteAllText(path, text);
        return path;
    }

    private string WritePng(string name, SKColor color, int width, int height)
    {
        using var bitmap = new SKBitmap(width, height);
        bitmap.Erase(color);
        var path = Path.Combine(_dir, name);
        // Encodes at quality 100 and writes the bytes, for use as a background or a logo.
        File.WriteAllBytes(path, bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
        return path;
    }

    /// <summary>
    /// The editor's private list of boxes, read by reflection; Boxes returns the list itself, so a
    /// box taken from it shows later edits.
    /// </summary>
    private static List<Container> Boxes(MainWindowView main) => Field<List<Container>>(main, "Containers");

    /// <summary>
    /// Add with the text typed in the Parameters dialog, then the box drawn with the mouse.
    /// </summary>
    private static void AddBox(MainWindowView main, string text, Point from, Point to)
    {
        Click(main, "Add");
        var parameters = Top<ParametersWindowView>();
        parameters.FindControl<TextBox>("TextBoxContainerText")!.Text = text;
        Click(parameters, "OK");
        // The Parameters dialog must be confirmed first; the drag that follows places the box from
        // its start to its end corner.
        Drag(main, from, to);
    }

    private static void LoadTemplate(MainWindowView main, string path)
    {
        // The file picker hands this path to the next Load Template press.
        Files.Next = path;
        Click(main, "Load Template");
    }

    /// <summary>
    /// A template of one box with the given content, the box selected with the mouse and Edit pressed.
    /// </summary>
    private ParametersWindowView EditBox(MainWindowView main, string content)
    {
        // Saved coordinates are 2.5 times the editor's (see the Preview test), so this box covers
        // (20,30)-(120,80) in the editor and the click at (40,40) selects it.
        LoadTemplate(main, WriteFile("t.txt", "{\"containers\":[{\"x\":50,\"y\":75,\"width\":250,\"height\":125,\"content\":\"" + content + "\"}]}"));
        Drag(main, new(40, 40), new(40, 40));
        Click(main, "Edit");
        return Top<ParametersWindowView>();
    }

    private static SKBitmap Pixels(Image image)
    {
        using var stream = new MemoryStream();
        ((Bitmap)image.Source!).Save(stream);
        // Encodes the shown Avalonia bitmap and decodes it with SkiaSharp, so single pixels can be
        // read.
        return SKBitmap.Decode(stream.ToArray());
    }

    private static MessageBoxWindowViewModel CloseMessage()
    {
        var box = Top<Window>();
        // Fails unless the window on top is a message box; its view model is returned for its
        // Message.
        var message = Assert.IsType<MessageBoxWindowViewModel>(box.DataContext);
        box.Close();
        Run();
        return message;
    }

    [AvaloniaFact]
    public void Mouse_DrawsMovesAndResizesAnAddedBox()
    {
        var main = OpenMain();

        // Drawn from (20,30) to (120,80).
        AddBox(main, "Welcome %fn", new(20, 30), new(120, 80));
        // A drag from inside the box moves it by (10,10), to (30,40)-(130,90).
        Drag(main, new(70, 55), new(80, 65));
        // A drag from the bottom-right corner resizes it to end at (150,100), which gives the
        // asserted corners.
        Drag(main, new(130, 90), new(150, 100));

        var box = Assert.Single(Boxes(main));
        Assert.Equal((30f, 40f, 150f, 100f), (box.TemplateX, box.TemplateY, box.BackgroundX, box.BackgroundY));
        // Defaults on adding: size 12, weight 400, no underline, colour 0|0|0; the font name
        // varies.
        Assert.Matches(@"^Welcome %fn;[^;]+;12;400;0;0;0\|0\|0$", box.Parameters);
        // A resize that ends at the top edge snaps the top there and leaves the left edge alone.
        Drag(main, new(70, 60), new(70, 60));
        Drag(main, new(150, 100), new(160, 1));
        Assert.Equal((30f, 0f, 160f, 100f), (box.TemplateX, box.TemplateY, box.BackgroundX, box.BackgroundY));
    }

    [AvaloniaFact]
    public void Edit_TakesStyleFromSelectFontAndColorFromSelectColor()
    {
        var main = OpenMain();
        var parameters = EditBox(main, "Hi;DejaVu Sans;12;400;0;0;0|0|0");
        // Index 0 picks the first "..." button, which opens the font window; index 1 below opens
        // the colour window.
        Click(parameters, "...", 0);
        var font = Top<SelectFontWindowView>();
        font.FindControl<TextBox>("SizeValue")!.Text = "20";
        font.FindControl<CheckBox>("UnderlinedText")!.IsChecked = true;
        Click(font, "OK");
        // The style box shows size, weight and underline flag, here 20pt and underlined.
        Assert.EndsWith("; 20pt; 400; 1; 0", parameters.FindControl<TextBox>("TextBoxStyle")!.Text);

        Click(parameters, "...", 1);
        var color = Top<SelectColorWindowView>();
        ((SelectColorWindowViewModel)color.DataContext!).Red = 255;
        Click(color, "OK");
        // Red alone at 255 gives the colour name Red, and 255|0|0 in Parameters.
        Assert.Equal("Red", parameters.FindControl<TextBox>("TextBoxColor")!.Text);

        parameters.FindControl<TextBox>("TextBoxContainerText")!.Text = "Hello";
        Click(parameters, "OK");
        Assert.Matches(@"^Hello;[^;]+;20;400;1;0;255\|0\|0$", Assert.Single(Boxes(main)).Parameters);
    }

    [AvaloniaFact]
    public void Edit_EmptyContentTakesTheTypedText_ASemicolonIsRefused()
    {
        var main = OpenMain();
        // The loaded box has empty content, and OK gives it the typed text with the default style.
        EditBox(main, "").FindControl<TextBox>("TextBoxContainerText")!.Text = "Hello";
        Click(Top<ParametersWindowView>(), "OK");
        var box = Assert.Single(Boxes(main));
        Assert.Matches(@"^Hello;[^;]+;12;400;0;0;0\|0\|0$", box.Parameters);

        Click(main, "Edit");
        var parameters = Top<ParametersWindowView>();
        parameters.FindControl<TextBox>("TextBoxContainerText")!.Text = "Hi; all";
        Click(parameters, "OK");
        // A semicolon would split the Parameters fields, so OK shows this error and the box keeps
        // its old text.
        Assert.Equal("ERROR: Text cannot contain ';'", CloseMessage().Message);
        parameters.Close();
        Assert.StartsWith("Hello;", box.Parameters);
    }

    [AvaloniaFact]
    public void SelectFont_SizeThatIsNoNumberIsNotTaken_EnterClosesIt()
    {
        var main = OpenMain();
        var parameters = EditBox(main, "Hi;DejaVu Sans;12;400;0;0;0|0|0");
        Click(parameters, "...", 0);
        var font = Top<SelectFontWindowView>();

        // "1x" is no number, so the size stays 12pt after Enter closes the window.
        font.FindControl<TextBox>("SizeValue")!.Text = "1x";
        Run();
        font.KeyPress(Key.Enter, RawInputModifiers.None, PhysicalKey.Enter, null);
        Run();
        Assert.DoesNotContain(font, Lifetime.Windows);
        Assert.EndsWith("; 12pt; 400; 0; 0", parameters.FindControl<TextBox>("TextBoxStyle")!.Text);
        parameters.Close();
    }

    [AvaloniaFact]
    public void ProgressBoxWhoseActionFails_ClosesAsNotDone()
    {
        OpenMain();
        // The action fails with IOException; the returned task is already complete after Run and
        // gives false.
        var shown = Dialogs.ShowMessageBoxWindow("Saving", "Wait", null, true, 100, _ => Task.FromException(new IOException("disk full")));
        Run();
        Assert.True(shown.IsCompleted);
        Assert.False(shown.Result);
    }

    [AvaloniaFact]
    public void Add_PhotoAndLogoContents_LogoIsEmbeddedOrRefused()
    {
        var main = OpenMain();
        var logo = WritePng("logo.png", SKColors.Blue, 8, 8);

        AddBox(main, "%ph", new(10, 10), new(90, 110));
        // The quoted logo path turns into the file's bytes in Base64 after "%lg;", the quotes
        // dropped.
        AddBox(main, $"%lg;\"{logo}\"", new(100, 10), new(180, 60));
        Assert.Equal(["%ph", "%lg;" + Convert.ToBase64String(File.ReadAllBytes(logo))], Boxes(main).Select(b => b.Parameters));

        Click(main, "Add");
        var parameters = Top<ParametersWindowView>();
        parameters.FindControl<TextBox>("TextBoxContainerText")!.Text = "%lg;/nowhere/logo.png";
        Click(parameters, "OK");
        // A missing logo file is refused, and the Parameters dialog stays on top for another try.
        Assert.Equal("ERROR: File not found at path: /nowhere/logo.png", CloseMessage().Message);
        Assert.Same(parameters, Top<ParametersWindowView>());
        parameters.Close();
    }

    [AvaloniaFact]
    public void DeleteRemovesTheSelectedBox_ClearRemovesAll()
    {
        var main = OpenMain();
        AddBox(main, "one", new(10, 10), new(90, 60));
        AddBox(main, "two", new(10, 100), new(90, 160));
        // A click inside "one" selects it, so Delete removes that box.
        Drag(main, new(50, 30), new(50, 30));

        Click(main, "Delete");
        Assert.Equal("two", Assert.Single(Boxes(main)).Parameters.Split(';')[0]);

        Click(main, "Clear");
        Assert.Empty(Boxes(main));
    }

    [AvaloniaFact]
    public void LoadBackground_FitsThePictureIntoTheField()
    {
        var main = OpenMain();
        Files.Next = WritePng("background.png", SKColors.Green, 480, 854);

        // The 480×854 picture is fitted into the field as 192×341: 480 / 2.5 = 192 and 854 / 2.5 =
        // 341.6, cut to 341.
        Click(main, "Load Background");

        var background = Field<SKBitmap>(main, "BackgroundImage");
        Assert.Equal((192, 341), (background.Width, background.Height));
        Assert.Equal(SKColors.Green, background.GetPixel(100, 100));
        // The first box's redraw starts from the background and leaves it intact.
        Click(main, "Add");
        Top<ParametersWindowView>().FindControl<TextBox>("TextBoxContainerText")!.Text = "Hi";
        Click(Top<ParametersWindowView>(), "OK");
        // A non-zero handle shows the background bitmap was not disposed by the redraw.
        Assert.NotEqual(IntPtr.Zero, background.Handle);
    }

    [AvaloniaFact]
    public void PreviewSavesTheTemplate_ItLoadsBackAndRendersInTheWatcher()
    {
        var main = OpenMain();
        var logo = WritePng("logo.png", SKColors.Blue, 8, 8);
        AddBox(main, "%ph", new(10, 10), new(90, 110));
        AddBox(main, $"%lg;{logo}", new(100, 10), new(180, 60));
        AddBox(main, "Hello %fn", new(10, 200), new(180, 260));
        var saved = Path.Combine(_dir, "vkv_template.txt");
        // The path the save picker will answer with.
        Files.Next = saved;

        Click(main, "Preview");
        var preview = Top<PreviewWindowView>();
        // Inside the photo box drawn at (10,10)-(90,110), the preview shows 200,200,200 gray.
        using (var shown = Pixels(preview.FindControl<Image>("ImageField")!))
            Assert.Equal(new SKColor(200, 200, 200), shown.GetPixel(50, 60));
        // Enter closes the preview, and the template is then at the path given above.
        preview.KeyPress(Key.Enter, RawInputModifiers.None, PhysicalKey.Enter, null);
        Run();
        Assert.DoesNotContain(preview, Lifetime.Windows);

        var template = JsonConvert.DeserializeObject<SerializationContainerCollection>(File.ReadAllText(saved))!;
        // The photo box (10,10)-(90,110) is saved at 2.5 times scale: X 25, Y 25, width 80 × 2.5 =
        // 200, height 100 × 2.5 = 250.
        Assert.Equal((25, 25, 200, 250), (template.Containers[0].X, template.Containers[0].Y, template.Containers[0].Width, template.Containers[0].Height));
        // The editor's empty background is 480×854 white, the size TallerioTemplate is built with
        // below.
        using var empty = SKBitmap.Decode(AssetLoader.Open(new Uri("avares://GarvaNex.EvriTro/Assets/EmptyBackground.bmp")));
        Assert.Equal((480, 854, SKColors.White), (empty.Width, empty.Height, empty.GetPixel(0, 0)));
        var tallerio = new TallerioTemplate(template.Containers, empty, 480, 854);
        Assert.True(tallerio.HasDynamicContent());
        using var photo = new SKBitmap(30, 40);
        photo.Erase(SKColors.Red);
        using var screen = tallerio.PlaceOnTemplate(SKImage.FromBitmap(photo), new PersonInfo { FirstName = "Ivan", LastName = "Petrov" });
        // At 2.5 times scale the photo covers x 25–225, y 25–275 and the logo x 250–450, y 25–150,
        // so these points lie in the red photo and the blue logo.
        Assert.Equal(SKColors.Red, screen.GetPixel(125, 150));
        Assert.Equal(SKColors.Blue, screen.GetPixel(350, 87));
        // Looks for one dark pixel from the rendered text in rows 560–579, inside the text box
        // that spans y 500–650.
        Assert.Contains(Enumerable.Range(25, 425 * 20), i => screen.GetPixel(25 + i % 425, 560 + i / 425).Red < 128);

        // A second main window loads the saved file and gets the same corners and Parameters, so
        // saving and loading lose nothing for these boxes.
        var reloaded = OpenMain();
        LoadTemplate(reloaded, saved);
        Assert.Equal(Boxes(main).Select(b => (b.TemplateX, b.TemplateY, b.BackgroundX, b.BackgroundY, b.Parameters)),
            Boxes(reloaded).Select(b => (b.TemplateX, b.TemplateY, b.BackgroundX, b.BackgroundY, b.Parameters)));
    }

    [AvaloniaFact]
    public void SaveWithNoBoxWritesAnEmptyTemplate_LoadOfOtherFileShowsTheError()
    {
        var main = OpenMain();
        var saved = Path.Combine(_dir, "empty.txt");
        Files.Next = saved;
        Click(main, "Preview");
        // SAVE writes the template without a key press; with no box the list is empty and nothing
        // is dynamic.
        Click(Top<PreviewWindowView>(), "SAVE");
        var template = JsonConvert.DeserializeObject<SerializationContainerCollection>(File.ReadAllText(saved))!;
        Assert.Empty(template.Containers);
        Assert.False(new TallerioTemplate(template.Containers, new SKBitmap(480, 854)).HasDynamicContent());

        LoadTemplate(main, WriteFile("notes.txt", "not a template"));
        // A file that is not JSON shows Json.NET's parse error in a message box.
        Assert.StartsWith("ERROR: Unexpected character encountered while parsing value: n.", CloseMessage().Message);
    }
}
