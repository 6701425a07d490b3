/*
 * Cached record of one monitored component: its id, parent link, folder, status history,
 * properties, messages, errors and additions. The provider builds send payloads and "%%"-joined
 * tags from these records.
 */
#nullable enable
using System;
using System.Collections.Generic;

namespace iMon.Provider.Models
{
    /// <summary>
    /// Мониторинг отдельного объекта
    /// </summary>
    public class MonitoringItem
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Null means no parent has been resolved yet.
        /// </summary>
        public Guid? Parent { get; set; }
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Slash-separated path whose segments go into the component tag ahead of the name.
        /// </summary>
        public string Folder { get; set; } = string.Empty;

        /// <summary>
        /// History of statuses with the newest last; deltas send only that last entry.
        /// </summary>
        public List<ComponentStatus> Status { get; set; } = new List<ComponentStatus>();
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();

        public List<ComponentLogMessage> Messages { get; set; } = new List<ComponentLogMessage>();
        public List<ComponentLogMessage> Errors { get; set; } = new List<ComponentLogMessage>();

        public Dictionary<string, string> Additions { get; set; } = new Dictionary<string, string>();

        public DateTime UpdateDate { get; set; } = DateTime.Now;
    }
}
