/*
 * Declares the connection status values and the observer that supplies data and logging.
 */
using iMon.API.DataContext;

namespace iMon.Provider.API {
    public enum ConnectionStatus { Connected, Disconnected }

    public interface IProviderApiObserver {
        MonitoringData ApiMonitoringData_GetAll();
        void LogMessage(string message);
    }
}
