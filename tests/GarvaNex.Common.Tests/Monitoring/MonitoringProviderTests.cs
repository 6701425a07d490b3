using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using iMon.Provider;
using iMon.Provider.Common;
using iMon.Provider.Common.Attributes;
using iMon.Provider.Models;

namespace GarvaNex.Common.Tests.Monitoring;

// One class, so the tests that set the provider's static instance do not run side by side.
public class MonitoringProviderTests
{
    [MonitoringClass("Reader", "reader", "", "Devices")]
    public class Reader
    {
        [MonitoringProperty("Device IP")] public string Ip { get; set; } = "127.0.0.1";
        [MonitoringBoolean("Online", "no", "yes")] public bool Online { get; set; }
    }

    [MonitoringClass("Port", "", "reader")]
    public class Port
    {
        [MonitoringProperty] public int Number { get; set; } = 2;
    }

    public class Door
    {
        public MonitoringComponent Lock { get; } = new MonitoringComponent(null, "Lock");
    }

    [Fact]
    public void OfflineProviderKeepsComponentsFoldersStatusesAndProps()
    {
        var provider = new MonitoringProvider(new iMonProviderSettings { ServiceHostAddress = "" });
        provider.Start();
        var root = provider.AddMonitoringComponent();
        Assert.Same(MonitoringProvider._processMonComp, root);

        var dataProvider = provider.AddMonitoringComponent(null, root, "DataProvider")!;
        // The port names its parent by global name before the reader exists: bound once it comes.
        var port = new Port();
        var portComp = provider.AddMonitoringComponent(port)!;
        var reader = new Reader();
        var readerComp = provider.AddMonitoringComponent(reader, dataProvider)!;
        Assert.Same(readerComp, provider.GetMonitoringComponent(reader));
        Assert.Equal(readerComp.Id, provider.GetMonitoringComponentById(portComp.Id)!.Parent);
        Assert.Equal("2", portComp.MonitoringProps["Number"]);

        // Props are read from the attributed members, again on each update.
        Assert.Equal("no", readerComp.MonitoringProps["Online"]);
        reader.Online = true;
        readerComp.UpdateMonitoring(false);
        var item = provider.GetMonitoringComponentById(readerComp.Id)!;
        Assert.Equal("yes", item.Properties["Online"]);
        Assert.Equal("127.0.0.1", item.Properties["Device IP"]);
        Assert.Equal(dataProvider.Id, item.Parent);
        Assert.Equal("Devices", item.Folder);

        // Only changes are kept in the status history; the other names stand for the same values.
        readerComp.Monitoring_SetStatus(MonitoringItemStatus.PASS);
        readerComp.Monitoring_SetStatus(MonitoringItemStatus.Run);
        readerComp.Monitoring_SetStatus(MonitoringItemStatus.FAIL);
        Assert.Equal(new[] { MonitoringItemStatus.Unknown, MonitoringItemStatus.Ok, MonitoringItemStatus.Error },
            item.Status.Select(x => x.Status));

        var folderId = provider.AddFolder(dataProvider, "Access Points/Door 1");
        var folder = provider.GetMonitoringComponentById(folderId)!;
        Assert.Equal(("Access Points/Door 1", dataProvider.Id), (folder.Folder, folder.Parent!.Value));

        var all = provider.ApiMonitoringData_GetAll();
        Assert.True(all.IsFullData);
        Assert.Equal("DataProvider%%Devices%%Reader", all.Data.Single(x => x.Id == readerComp.Id).Tag);
        Assert.Equal("DataProvider%%Devices%%Reader%%Port", all.Data.Single(x => x.Id == portComp.Id).Tag);
        // The unnamed folder item carries no status history.
        Assert.Empty(all.Data.Single(x => x.Id == folderId).Status);

        // Messages from many threads at once are all kept, up to the last 100.
        Parallel.For(0, 2000, i => readerComp.Monitoring_SendMessage($"m{i}"));
        Assert.Equal(100, item.Messages.Count);

        // A component held in a member of the base type is a child too.
        var door = new Door();
        var doorComp = provider.AddMonitoringComponent(door)!;
        Assert.Equal(doorComp.Id, provider.GetMonitoringComponentById(door.Lock.Id)!.Parent);

        provider.RemoveMonitoringComponent(reader);
        Assert.Null(provider.GetMonitoringComponentById(readerComp.Id));
        // The port keeps the removed parent's id: its tag stops there.
        Assert.Equal("Port", provider.ApiMonitoringData_GetAll().Data.Single(x => x.Id == portComp.Id).Tag);
        // The global name is free again: a new port waits, then binds to the object added under that name.
        var newPort = provider.AddMonitoringComponent(new Port())!;
        Assert.Null(provider.GetMonitoringComponentById(newPort.Id)!.Parent);
        var hub = provider.AddMonitoringComponent(new object(), displayName: "Hub", globalName: "reader")!;
        Assert.Equal(hub.Id, provider.GetMonitoringComponentById(newPort.Id)!.Parent);
        // An object added again gets a new component.
        Assert.NotEqual(portComp.Id, provider.AddMonitoringComponent(port)!.Id);
        provider.Stop();
    }

    [Fact]
    public void ProviderSendsItsTreeToTheMonitoringServer()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var lines = new ConcurrentQueue<string>();
        using var server = new Process
        {
            StartInfo = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "iMonServer.dll")}\" {port}")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            }
        };
        server.OutputDataReceived += (_, e) => { if (e.Data != null) lines.Enqueue(e.Data); };
        server.Start();
        server.BeginOutputReadLine();
        MonitoringProvider? provider = null;
        try
        {
            Assert.True(WaitFor(lines, "iMonServer listening"));

            provider = new MonitoringProvider(new iMonProviderSettings { ServiceHostAddress = $"127.0.0.1:{port}" });
            var root = provider.AddMonitoringComponent();
            root.MonitoringProps["License"] = "Fail";
            var terminal = new MonitoringComponent(null, "Terminal");
            terminal.Monitoring_SetFolder("Access Points/Door 1");
            terminal.Monitoring_SetParent(root);
            terminal.Monitoring_SetStatus(MonitoringItemStatus.NO_DATA);
            terminal.MonitoringProps["Device IP"] = "127.0.0.1";
            terminal.UpdateMonitoring(false);
            provider.Start();

            // On connect the server asks for the whole tree.
            Assert.True(WaitFor(lines, "[data] full"));
            Assert.True(WaitFor(lines, $"[item] id={terminal.Id} name=Terminal path=Access Points/Door 1/Terminal status=Unknown props={{Device IP=127.0.0.1}}"));
            Assert.True(WaitFor(lines, $"[item] id={root.Id} name= path= status=- props={{License=Fail}}"));

            // Changes sent while online arrive one by one.
            var updated = false;
            for (var i = 0; i < 30 && !updated; i++)
            {
                terminal.Monitoring_SetStatus(MonitoringItemStatus.PASS, true);
                updated = WaitFor(lines, $"[item] id={terminal.Id} name=Terminal path=Access Points/Door 1/Terminal status=Ok", 500);
            }
            Assert.True(updated);
            Assert.Contains(lines, x => x.StartsWith("[data] update"));
        }
        finally
        {
            provider?.Stop();
            server.Kill(true);
        }
    }

    private static bool WaitFor(ConcurrentQueue<string> lines, string text, int timeoutMs = 15000)
    {
        var sw = Stopwatch.StartNew();
        while (sw.ElapsedMilliseconds < timeoutMs)
        {
            if (lines.Any(x => x.Contains(text)))
            {
                return true;
            }
            Thread.Sleep(100);
        }
        return false;
    }
}
