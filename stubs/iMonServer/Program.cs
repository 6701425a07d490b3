// Stand-in for the monitoring server (not in the repo) that the iMon provider (005) connects to:
// a SignalR hub at /providerapi on loopback that takes Ping and SendMonitoringData, asks each
// provider that connects for its full data (GetMonitoringData) and prints every item it receives.
using iMon.API;
using iMon.API.DataContext;
using Microsoft.AspNetCore.SignalR;

namespace iMonServer
{
    public class ProviderHub : Hub
    {
        public override async Task OnConnectedAsync()
        {
            Console.WriteLine($"[connected] {Context.ConnectionId}");
            await Clients.Caller.SendAsync(ClientMethods.GetMonitoringData);
            await base.OnConnectedAsync();
        }

        public override Task OnDisconnectedAsync(Exception? exception)
        {
            Console.WriteLine($"[disconnected] {Context.ConnectionId}");
            return base.OnDisconnectedAsync(exception);
        }

        public void Ping(MonitoringProcessMetrics ping)
        {
            Console.WriteLine($"[ping] {ping.Workstation}/{ping.ProcessName} version={ping.Data.AppVersion} cpu={ping.Data.CpuUsage}% memory={ping.Data.MemoryUsage}MB uptime={ping.Data.UptimeStr}");
        }

        public void SendMonitoringData(MonitoringData data)
        {
            Console.WriteLine($"[data] {(data.IsFullData ? "full" : "update")}, {data.Data.Count} item(s)");
            foreach (var item in data.Data)
            {
                var status = item.Status.Count > 0 ? item.Status.Last().Status.ToString() : "-";
                var props = string.Join("; ", item.Properties.Select(x => $"{x.Key}={x.Value}"));
                Console.WriteLine($"[item] id={item.Id} name={item.Name} path={item.Tag.Replace("%%", "/")} status={status} props={{{props}}}");
                item.Messages.ForEach(x => Console.WriteLine($"[message] id={item.Id} {x.Date:dd.MM.yyyy HH:mm:ss} {x.Message}"));
                item.Errors.ForEach(x => Console.WriteLine($"[error] id={item.Id} {x.Date:dd.MM.yyyy HH:mm:ss} {x.Message}"));
            }
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            // The provider's default port is 55851 (MonitoringProvider.NormalizeAddress).
            var port = args.Length > 0 ? int.Parse(args[0]) : 55851;
            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            builder.Services.AddSignalR();

            var app = builder.Build();
            app.MapHub<ProviderHub>("/providerapi");
            app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine($"iMonServer listening on http://127.0.0.1:{port}/providerapi"));
            app.Run();
        }
    }
}
