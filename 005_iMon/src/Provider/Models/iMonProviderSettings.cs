/*
 * Server "host[:port]", process alias that defaults to the process name, and metrics sampling
 * interval.
 */
#nullable enable

namespace iMon.Provider.Models
{
    public class iMonProviderSettings
    {
        public string ServiceHostAddress { get; set; } = string.Empty;

        public string ProcessAlias { get; set; } = string.Empty;


        public int SendMetricsIntervalMs { get; set; } = 5000;
    }
}
