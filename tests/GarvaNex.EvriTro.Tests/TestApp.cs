using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Platform;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using GarvaNex.EvriTro.Views;

[assembly: AvaloniaTestApplication(typeof(GarvaNex.EvriTro.Tests.TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarvaNex.EvriTro.Tests;

/// <summary>
/// EvriTro's App on the headless platform with Skia drawing, a classic desktop lifetime (the dialogs take their
/// owner from its window list) and a file picker that answers with the path the test sets.
/// </summary>
public static class TestApp
{
    public static readonly FilePicker Files = new();

    public static ClassicDesktopStyleApplicationLifetime Lifetime { get; private set; } = null!;

    /// <summary>
    /// Each test gets its own application; it gets its own lifetime too, set past the setter that refuses it once
    /// the application is set up. Start() would run a main loop, so only the lifetime's window tracking is started.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>()
        .UseSkia()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false })
        .With<IStorageProviderFactory>(Files)
        .AfterSetup(builder =>
        {
            Lifetime = new ClassicDesktopStyleApplicationLifetime();
            typeof(ClassicDesktopStyleApplicationLifetime).GetMethod("SubscribeGlobalEvents", BindingFlags.NonPublic | BindingFlags.Instance)!
                .Invoke(Lifetime, null);
            typeof(Application).GetField("_applicationLifetime", BindingFlags.NonPublic | BindingFlags.Instance)!
                .SetValue(builder.Instance, Lifetime);
        });

    public static MainWindowView OpenMain()
    {
        var main = new MainWindowView();
        main.Show();
        Run();
        return main;
    }

    public static void Run()
    {
        Dispatcher.UIThread.RunJobs();
        AvaloniaHeadlessPlatform.ForceRenderTimerTick();
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>
    /// The window opened last (a dialog sits on top of its owner).
    /// </summary>
    public static T Top<T>() where T : Window
    {
        Run();
        return Assert.IsAssignableFrom<T>(Lifetime.Windows[^1]);
    }

    public static void Click(Window window, string content, int index = 0)
    {
        window.GetLogicalDescendants().OfType<Button>().Where(b => b.Content as string == content).ElementAt(index)
            .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Run();
    }

    /// <summary>
    /// Presses, moves and releases the left button on the editor's field, in field coordinates.
    /// </summary>
    public static void Drag(Window main, Point from, Point to)
    {
        var origin = main.FindControl<Image>("ImageField")!.TranslatePoint(default, main)!.Value;
        main.MouseDown(origin + from, MouseButton.Left);
        main.MouseMove(origin + to);
        main.MouseUp(origin + to, MouseButton.Left);
        Run();
    }

    public static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(owner)!;
}

/// <summary>
/// Open and save pickers return <see cref="Next"/> (null: cancelled).
/// </summary>
public class FilePicker : IStorageProviderFactory
{
    public string? Next { get; set; }

    public IStorageProvider CreateProvider(TopLevel topLevel) => Storage.Create<IStorageProvider>(this);
}

/// <summary>
/// Answers the calls the dialogs make; Avalonia's storage interfaces cannot be implemented by hand.
/// </summary>
public class Storage : DispatchProxy
{
    private FilePicker _picker = null!;
    private string? _path;

    public static T Create<T>(FilePicker picker, string? path = null) where T : class
    {
        var proxy = Create<T, Storage>();
        var storage = (Storage)(object)proxy;
        (storage._picker, storage._path) = (picker, path);
        return proxy;
    }

    protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name switch
    {
        "OpenFilePickerAsync" => Task.FromResult<IReadOnlyList<IStorageFile>>(
            _picker.Next == null ? [] : [Create<IStorageFile>(_picker, _picker.Next)]),
        "SaveFilePickerAsync" => Task.FromResult(_picker.Next == null ? null : Create<IStorageFile>(_picker, _picker.Next)),
        "TryGetFolderFromPathAsync" => Task.FromResult<IStorageFolder?>(null),
        "get_Path" => new Uri(_path!),
        "Dispose" => null,
        _ => throw new NotSupportedException(method.Name)
    };
}
