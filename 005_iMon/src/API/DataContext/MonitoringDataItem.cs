/*
 * One monitored item in a form ready for transfer. It carries an identifier, a name and a tag, a
 * list of statuses, two string maps for properties and additions, and lists of messages and
 * errors. Strings start empty and every collection starts empty, so none of them is null by
 * default.
 */
using iMon.Provider.Models;
using System;
using System.Collections.Generic;

namespace iMon.API.DataContext
{
    public class MonitoringDataItem
    {
        public Guid Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Tag { get; set; } = string.Empty;
        public List<MonitoringStatus> Status { get; set; } = new List<MonitoringStatus>();
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Additions { get; set; } = new Dictionary<string, string>();
        public List<MonitoringMessage> Messages { get; set; } = new List<MonitoringMessage>();
        public List<MonitoringMessage> Errors { get; set; } = new List<MonitoringMessage>();
    }
}
