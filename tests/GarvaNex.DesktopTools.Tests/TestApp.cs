using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Platform;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using SqlServer;

[assembly: AvaloniaTestApplication(typeof(GarvaNex.DesktopTools.Tests.TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarvaNex.DesktopTools.Tests;

/// <summary>
/// 020's App (Fluent and DataGrid themes) on the headless platform with Skia drawing, with a classic desktop lifetime (the dialogs
/// and the file picker take their window from its list) and a file picker answering with <see cref="PickedFile"/>.
/// Before the first settings read, the SQL Server stand-in and a free WebSocket port go into appsettings.json.
/// </summary>
public static class TestApp
{
    private static readonly Lazy<TdsServer> SqlServer = new(StartLoopback);

    public static string? PickedFile { get; set; }

    public static ClassicDesktopStyleApplicationLifetime Lifetime { get; private set; } = null!;

    public static int WebSocketPort { get; private set; }

    public static AppBuilder BuildAvaloniaApp()
    {
        _ = SqlServer.Value;
        return AppBuilder.Configure<RecognitionTest.App>()
            .UseSkia()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false })
            .With<IStorageProviderFactory>(new Picker())
            .AfterSetup(builder =>
            {
                // Start() would run a main loop, so only the lifetime's window tracking is started.
                Lifetime = new ClassicDesktopStyleApplicationLifetime();
                typeof(ClassicDesktopStyleApplicationLifetime).GetMethod("SubscribeGlobalEvents", BindingFlags.NonPublic | BindingFlags.Instance)!
                    .Invoke(Lifetime, null);
                typeof(Application).GetField("_applicationLifetime", BindingFlags.NonPublic | BindingFlags.Instance)!
                    .SetValue(builder.Instance, Lifetime);
            });
    }

    private static TdsServer StartLoopback()
    {
        var database = Path.Combine(Path.GetTempPath(), $"acs-{Guid.NewGuid():N}.db");
        var server = new TdsServer(database);
        server.Start();
        AppDomain.CurrentDomain.ProcessExit += (_, _) =>
        {
            server.Dispose();
            File.Delete(database);
        };

        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        WebSocketPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var path = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
        var settings = JsonNode.Parse(File.ReadAllText(path))!;
        settings["DbInstance"] = $"127.0.0.1,{server.Port}";
        settings["WebSocketPort"] = WebSocketPort.ToString();
        File.WriteAllText(path, settings.ToJsonString());
        return server;
    }

    public static T Open<T>(T window) where T : Window
    {
        window.Show();
        Run();
        return window;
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
    public static Window Top()
    {
        Run();
        return Lifetime.Windows[^1];
    }

    /// <summary>
    /// The text of the message box on top, which is then closed with its button.
    /// </summary>
    public static string CloseMessageBox(string button = "OK")
    {
        var box = Top();
        var text = box.GetLogicalDescendants().OfType<SelectableTextBlock>().Single().Text!;
        Click(box, button);
        Assert.DoesNotContain(box, Lifetime.Windows);
        return text;
    }

    public static void Click(Window window, string content)
    {
        window.GetLogicalDescendants().OfType<Button>().First(b => content.Equals(b.Content))
            .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Run();
    }

    public static T Find<T>(Window window, string name) where T : Control => window.FindControl<T>(name)!;

    public static async Task Until(Func<bool> condition)
    {
        for (int i = 0; i < 100 && !condition(); i++)
        {
            await Task.Delay(100);
            Run();
        }
        Assert.True(condition());
    }

    public static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(owner)!;

    public static void SetField(object owner, string name, object value) =>
        owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(owner, value);

    public static void Call(object owner, string name, params object?[] args)
    {
        owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(owner, args);
        Run();
    }

    /// <summary>
    /// The file picker's answer; Avalonia's storage interfaces cannot be implemented by hand.
    /// </summary>
    private class Picker : IStorageProviderFactory
    {
        public IStorageProvider CreateProvider(TopLevel topLevel) => Storage.Create<IStorageProvider>(null);
    }

    public class Storage : DispatchProxy
    {
        private string? _path;

        public static T Create<T>(string? path) where T : class
        {
            var proxy = Create<T, Storage>();
            ((Storage)(object)proxy)._path = path;
            return proxy;
        }

        protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name switch
        {
            "OpenFilePickerAsync" => Task.FromResult<IReadOnlyList<IStorageFile>>(
                PickedFile == null ? [] : [Create<IStorageFile>(PickedFile)]),
            "TryGetFolderFromPathAsync" => Task.FromResult<IStorageFolder?>(null),
            "get_Path" => new Uri(_path!),
            _ => throw new NotSupportedException(method.Name)
        };
    }
}
