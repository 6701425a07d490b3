/*
 * Samples CPU, memory and uptime of the current process on a background loop and keeps the latest
 * values in one ProcessMetrics object, read through CurrentMetrics. On Windows it reads
 * performance counters that are created on first use. On every other platform it computes the CPU
 * share from the growth of TotalProcessorTime between two samples and measures uptime from its
 * first sample. Sampling errors are logged and the loop keeps going until its token is cancelled.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using iMon.API;
using System.Runtime.InteropServices;

namespace iMon.Provider.ProcessMetrics
{
    /// <summary>
    /// CPU as a percentage of all cores together, memory in whole MiB (private bytes on Windows,
    /// working set elsewhere), and uptime.
    /// </summary>
    public class ProcessMetrics
    {
        public double CpuUsage { get; set; }
        public int MemoryUsage { get; set; }
        public TimeSpan ProcessUptime { get; set; } = TimeSpan.Zero;
    }

    public class ProcessMetricsManager
    {
        PerformanceCounter? _cpuCounter;
        PerformanceCounter? _upTimeCounter;
        PerformanceCounter? _memoryCounter;
        LinuxResourceUsage _linuxResourceUsage;
        private Logger _logger;
        private ProcessMetrics _processMetrics = new ProcessMetrics();
        /// <summary>
        /// While this is still MinValue, no non-Windows sample has been taken; the first sample
        /// stores these fields only as a baseline.
        /// </summary>
        DateTime _lastCheckTime = DateTime.MinValue;
        TimeSpan _lastTotalProcessorTime = TimeSpan.Zero;
        DateTime _startTime = DateTime.MinValue;
        private readonly Stopwatch _stopWatch = new Stopwatch();

        public ProcessMetricsManager(Logger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Exceptions from Update are logged and don't stop the loop; it ends when cancellation
        /// makes the delay throw.
        /// </summary>
        public void Start(int interval, CancellationToken token)
        {
            Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        Update();
                    }
                    catch (Exception ex)
                    {
                        _logger.SendMessage("Error - " + ex.Message + " " + ex.InnerException?.Message);

                    }
                    await Task.Delay(interval, token);
                }

                _stopWatch.Stop();
            });
        }

        private void Update()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                UpdateForWindows();
                return;
            }

            UpdateForLinux();
        }



        private void UpdateForWindows()
        {
            if (_cpuCounter == null)
            {
                // Each counter is created on first use and reused on later samples.
                _cpuCounter = new PerformanceCounter("Process", "% Processor Time", GetInstanceName());
            }
            double cpu = _cpuCounter.NextValue();
            // % Processor Time is summed over all cores, hence the division: a reading of 150 on a
            // 4-core machine gives 37.5.
            _processMetrics.CpuUsage = Math.Round(cpu / Environment.ProcessorCount, 1);

            if (_memoryCounter == null)
            {
                _memoryCounter = new PerformanceCounter("Process", "Private Bytes", GetInstanceName());
            }
            var mem = _memoryCounter.NextValue();
            // Private bytes in whole MiB, truncated: 157,286,400 bytes gives 150.
            _processMetrics.MemoryUsage = (int)(mem / 1024d / 1024d);


            if (_upTimeCounter == null)
            {
                _upTimeCounter = new PerformanceCounter("Process", "Elapsed Time", GetInstanceName());
                // The new counter is read once before the read whose value is stored.
                _upTimeCounter.NextValue();
            }
            _processMetrics.ProcessUptime = TimeSpan.FromSeconds(_upTimeCounter.NextValue());
        }

        /// <summary>
        /// The counter instance of this process: instances of one program are named "name",
        /// "name#1" and so on, so the one whose "ID Process" is this process id is looked up.
        /// </summary>
        private static string GetInstanceName()
        {
            using var proc = Process.GetCurrentProcess();
            foreach (var name in new PerformanceCounterCategory("Process").GetInstanceNames().Where(x => x == proc.ProcessName || x.StartsWith(proc.ProcessName + "#")))
            {
                using var idCounter = new PerformanceCounter("Process", "ID Process", name, true);
                if ((int)idCounter.RawValue == proc.Id)
                {
                    return name;
                }
            }
            // Falls back to the bare process name when no instance matches this process id.
            return proc.ProcessName;
        }

        private void UpdateForLinux()
        {
            var currentTime = DateTime.Now;
            using var proc = Process.GetCurrentProcess();


            // The first call only stores the baseline and returns, so CPU, memory and uptime keep
            // their defaults until the second sample.
            if (_lastCheckTime == DateTime.MinValue)
            {
                _startTime = currentTime;
                _lastCheckTime = currentTime;
                _lastTotalProcessorTime = proc.TotalProcessorTime;
                _stopWatch.Start();
                return;
            }

            _stopWatch.Stop();

            var totalProcessorTime = proc.TotalProcessorTime;

            //calculating CPU time in ms the process was runnning since the last check
            var cpuUsedMs = (totalProcessorTime - _lastTotalProcessorTime).TotalMilliseconds;

            //ms that have passed since last check
            var totalMsPassed = (currentTime - _lastCheckTime).TotalMilliseconds;

            //CPU usage in % = totalMsASpent / (usage in % by each core* cpu cores task manager shows) 
            var cpuUsageTotal = cpuUsedMs / (Environment.ProcessorCount * totalMsPassed);

            // Example: 2,000 ms of CPU over 5,000 ms on 4 cores gives 2000 / (4 × 5000) = 0.1,
            // stored as 10.0.
            _processMetrics.CpuUsage = Math.Round(cpuUsageTotal * 100, 1);
            _processMetrics.ProcessUptime = currentTime - _startTime;
            // Working set in whole MiB, truncated by integer division.
            _processMetrics.MemoryUsage = (int)(proc.WorkingSet64 / 1048576);

            _lastTotalProcessorTime = totalProcessorTime;
            _lastCheckTime = currentTime;
            _stopWatch.Start();
        }

        public ProcessMetrics CurrentMetrics => _processMetrics;

    }
}
