/*
 * Contract for a monitoring provider that runs between Start, which takes a cancellation token,
 * and Stop. It maps arbitrary objects to IMonitoringComponent entries, and its errors and messages
 * take an optional component id.
 */
namespace iMon.Provider.Common;

public interface IMonitoringProvider
{
    void Start(System.Threading.CancellationToken cancellationToken);

    void Stop();

    void UpdateMonitoringComponent(object obj, bool send);

    void SendError(string error, System.Guid? id = null);

    void SendMessage(string message, System.Guid? id = null);

    void RemoveMonitoringComponent(object obj);

    System.Guid AddFolder(IMonitoringComponent parent, string path);

    IMonitoringComponent GetMonitoringComponent(object obj);

    IMonitoringComponent AddMonitoringComponent(object obj, IMonitoringComponent parent = null, string displayName = "", string globalName = "", bool send = false);
}
