/*
 * A batch of monitoring items, with a flag that defaults to false and a list that starts empty.
 */
using System.Collections.Generic;

namespace iMon.API.DataContext
{
    public class MonitoringData
    {
        public bool IsFullData { get; set; } = false;
        public List<MonitoringDataItem> Data { get; set; } = new List<MonitoringDataItem>();
    }
}
