/*
 * Contract for an object shown in monitoring, covering its identity, its names, its placement
 * under a parent or folder, an optional status and string properties. The Monitoring_Set methods
 * default send to false, while UpdateMonitoring defaults send to true.
 */
namespace iMon.Provider.Common
{
    using System;
    using System.Collections.Generic;
    public interface IMonitoringComponent
    {
        string Folder { get; }
        string GlobalName { get; }
        Guid Id { get; }
        Dictionary<string, string> MonitoringProps { get; }
        MonitoringItemStatus? MonitoringStatus { get; }
        string Name { get; }
        IMonitoringComponent Parent { get; }
        string ParentGlobalName { get; }

        void AddFolder(string path);
        void Monitoring_SendError(string error);
        void Monitoring_SendMessage(string msg);
        void Monitoring_SetFolder(string folderPath, bool send = false);
        void Monitoring_SetParent(IMonitoringComponent parent, bool send = false);
        void Monitoring_SetStatus(MonitoringItemStatus status, bool send = false);
        void UpdateMonitoring(bool send = true);
    }
}
