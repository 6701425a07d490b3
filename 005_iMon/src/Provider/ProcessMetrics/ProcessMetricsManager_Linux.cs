/*
 * Reads the resource usage of the calling process through libc getrusage via P/Invoke. It converts
 * the result into LinuxResourceUsage, with user and system CPU times in microseconds, and returns
 * null when the call reports failure.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Concurrent;
namespace iMon.Provider.ProcessMetrics
{
    public class ProcessMetricsManager_Linux
    {


        [DllImport("libc", EntryPoint = "getrusage", SetLastError = true)]
        public static extern Int32 getrusage64(Int32 who, ref RawLinuxResourceUsage_64 resourceUsage);

        public static LinuxResourceUsage GetProcessResUsage()
        {
            return GetProcessResUsage(0); // RUSAGE_SELF = 0
        }

        static LinuxResourceUsage GetProcessResUsage(int scope)
        {
            RawLinuxResourceUsage_64 rawUsage = new RawLinuxResourceUsage_64();
            // Eighteen longs cover the 64-bit struct rusage: two timevals (four values) followed
            // by fourteen long counters.
            rawUsage.Raw = new long[18];

            if (getrusage64(scope, ref rawUsage) != 0)
            {
                return null;
            }

            // Each timeval is seconds followed by microseconds, so seconds 2 and microseconds
            // 500000 give 2,500,000.
            LinuxResourceUsage usage = new LinuxResourceUsage
            {
                Process_CPU = rawUsage.Raw[00] * 1000000 + rawUsage.Raw[01],
                System_CPU = rawUsage.Raw[02] * 1000000 + rawUsage.Raw[03],
                Max_Rss = rawUsage.Raw[04],
            };
            return usage;
        }


    }


    public class LinuxResourceUsageInterop
    {
    }


    public class LinuxResourceUsage
    {
        /// <summary>
        /// Total amount of time spent executing in user mode, in microseconds
        /// </summary>
        public long Process_CPU { get; set; }

        /// <summary>
        /// Total amount of time spent executing in kernel mode, in microseconds
        /// </summary> 
        public long System_CPU { get; set; }

        /// <summary>
        /// The ru_maxrss field, peak resident set size, copied without conversion.
        /// </summary>
        public long Max_Rss { get; set; }
    }
}
