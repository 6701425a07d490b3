#nullable enable
using iMon.Provider.Common;
using System;

namespace iMon.Provider.Models
{
    /// <summary>
    /// Для хранения статуса под наблюдением
    /// </summary>
    public class ComponentStatus
    {
        public MonitoringItemStatus Status { get; set; }
        /// <summary>
        /// Local creation time marks when the status was recorded.
        /// </summary>
        public DateTime Date { get; set; } = DateTime.Now;
    }
}
