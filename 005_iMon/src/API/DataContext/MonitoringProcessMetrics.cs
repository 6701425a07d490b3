/*
 * Labels process metrics with the machine name and the current process name, both read once when
 * an instance is constructed.
 */
using System;
using System.Diagnostics;

namespace iMon.API.DataContext
{
    public class MonitoringProcessMetrics
    {
        public string Workstation { get; set; } = Environment.MachineName;
        public string ProcessName { get; set; } = Process.GetCurrentProcess().ProcessName;
        public ProcessMetricsData Data { get; set; } = new ProcessMetricsData();
    }
}
