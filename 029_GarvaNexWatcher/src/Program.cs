/*
 * Starts the Watcher worker either as a plain console process or under the host's service
 * lifetime. With a first argument of "debug" in any case, it runs a Worker directly until a key is
 * pressed. Otherwise it exits with code 1 unless it is running as a service, then builds a generic
 * host that injects the shared Logger into the hosted Worker and adds Windows service or systemd
 * integration by OS. A process-wide handler writes unhandled exception messages to a file.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using GarvaNex.Common;
using GarvaNex.Common.Services;


namespace GarvaNex.Watcher
{
    public class Program
    {
        public static async Task Main(string[] args)
        {
            // Services often start in another working directory, so this makes relative paths,
            // such as the crash file below, resolve beside the executable.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);

            var logger = new Logger("Watcher");

            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;

            if (args.Length > 0 && args[0].Equals("debug", StringComparison.CurrentCultureIgnoreCase))
            {
                logger.Write(Common.Interfaces.LogType.info, "Running in DEBUG mode...", noConsole: true);

                Console.WriteLine("Press any key to stop service...\n");

                var worker = new Worker(logger);

                var cancellation = new CancellationTokenSource();

                // Not awaited, so the console can block on a key while the worker runs; the token
                // is never cancelled here.
                _ = worker.StartAsync(cancellation.Token);

                Console.ReadKey();

                await worker.StopAsync(cancellation.Token);

                return;
            }

            if (!Functions.IsRunningAsService())
            {
                logger.Write(Common.Interfaces.LogType.warn, "This application must be run as service. Use 'debug' partameter for console mode.", noConsole: true);

                Environment.Exit(1);

                return;
            }

            var builder = Host.CreateDefaultBuilder(args);
           

            builder.ConfigureServices((hostContext, services) =>
            {
                // Добавляем Logger в DI-контейнер
                services.AddSingleton<Logger>(logger);
                services.AddHostedService<Worker>();
            });

            if (OperatingSystem.IsWindows())
                builder.UseWindowsService();
            else if (OperatingSystem.IsLinux())
                builder.UseSystemd();
           
            else
            {
                logger.Write(Common.Interfaces.LogType.warn, "Unsupported OS", noConsole: true);

                Environment.Exit(1);

                return;
            }

            var host = builder.Build();

            await host.RunAsync();
        }

        private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            var exception = (Exception)args.ExceptionObject;

            // Only the message is kept, and each crash overwrites the previous file.
            File.WriteAllText("UnhandledException.txt", exception.Message);
        }
    }
}
