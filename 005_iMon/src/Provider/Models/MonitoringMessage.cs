/*
 * Date/message and date/status pairs that cache entries are copied into before they are sent.
 */
using iMon.Provider.Common;
using System;

namespace iMon.Provider.Models
{
    public class MonitoringMessage
    {
        public DateTime Date { get; set; }
        public string Message { get; set; }
    }

    public class MonitoringStatus
    {
        public DateTime Date { get; set; }
        public MonitoringItemStatus Status { get; set; }
    }

}
