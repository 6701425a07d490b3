/*
 * Holds machine CPU, memory, uptime, IP and name; the string members start as null.
 */
using System;

namespace iMon.API.DataContext
{
    public class WorkstationMetrics
    {
        public double CpuUsage { get; set; }
        public int MemoryUsage { get; set; }
        public TimeSpan Uptime { get; set; }
        public string IP { get; set; }
        public string MachineName { get; set; }
    }
}
