/*
 * Runs the replicator Worker in one of two ways. With "debug" as the first argument (in any case)
 * it runs as a console process that stops when Enter is pressed. Otherwise it runs as a hosted
 * service under the Windows service manager or systemd. Started any other way outside a service
 * manager, it logs a warning and exits with code 1. The working folder is switched first, so every
 * later relative path resolves there.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using GarvaNex.Common;
using GarvaNex.Common.Services;

namespace GarvaNex.Replicator
{
    public class Program
    {
        public static async Task Main(string[] args)
        {
            // Relative paths resolve against the executable's folder, as a service starts elsewhere.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);

            var logger = new Logger("Replicator");

            if (args.Length > 0 && args[0].Equals("debug", StringComparison.CurrentCultureIgnoreCase))
            {
                logger.Write(Common.Interfaces.LogType.Info, "Running in DEBUG mode...", noConsole: true);

                Console.WriteLine("Press Enter to stop service...\n");

                var worker = new Worker(logger);

                var tokenSource = new CancellationTokenSource();

                // StartAsync is not awaited, so the console thread can wait for Enter while the
                // worker runs.
                _ = worker.StartAsync(tokenSource.Token);

                Console.ReadLine();

                // The token source is never cancelled here, so StopAsync gets an uncancelled token
                // and its shutdown is not cut short.
                await worker.StopAsync(tokenSource.Token);

                return;
            }

            if (!Functions.IsRunningAsService())
            {
                logger.Write(Common.Interfaces.LogType.Warning, "This application must be run as service. Use 'debug' parameter for console mode.", noConsole: true);

                Environment.Exit(1);

                return;
            }

            var builder = Host.CreateDefaultBuilder(args);

            builder.ConfigureServices(services =>
            {
                // The debug path builds Worker from this logger by hand; here the same instance is
                // registered so the container can supply it to the hosted Worker.
                services.AddSingleton(logger);
                services.AddHostedService<Worker>();
            });

            if (OperatingSystem.IsWindows())
                builder.UseWindowsService();
            else
                builder.UseSystemd();

            await builder.Build().RunAsync();
        }
    }
}
