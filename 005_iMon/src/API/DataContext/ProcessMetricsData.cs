/*
 * Holds process CPU, memory, version and uptime, and formats uptime as text: 1.02:03:04 gives "1
 * days 2 hours 3 minutes 4 seconds".
 */
using System;

namespace iMon.API.DataContext
{
    public class ProcessMetricsData
    {
        public double CpuUsage { get; set; }
        public int MemoryUsage { get; set; }
        public string UptimeStr => $"{Uptime.Days} days {Uptime.Hours} hours {Uptime.Minutes} minutes {Uptime.Seconds} seconds";
        public string AppVersion { get; set; } = string.Empty;
        public TimeSpan Uptime { get; set; } = TimeSpan.Zero;
    }
}
