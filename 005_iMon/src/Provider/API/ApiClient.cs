/*
 * Links a provider process to a monitoring service over a SignalR hub and sends monitoring and
 * process-metrics data to it. The constructor builds the connection, registers a handler the
 * server can call to pull data from the observer, and hooks close and reconnect events for
 * logging. Start runs a background loop that opens the connection and records a status field,
 * which the send methods check before sending. Failures are logged through the observer instead of
 * being thrown, except the disconnected check in the send methods.
 */
using iMon.API;
using iMon.API.DataContext;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace iMon.Provider.API
{
    public class ApiClient {
        private readonly HubConnection _hubConnection;
        private readonly string _serviceUrl;
        private readonly string _processAlias;
        private readonly IProviderApiObserver _provider;
        private CancellationTokenSource _connectionWatcherTaskCancelSrc;
        /// <summary>
        /// Starts as Disconnected; the watcher loop writes it, and the send methods and Status read
        /// it.
        /// </summary>
        private ConnectionStatus _connectionStatus = ConnectionStatus.Disconnected;
        private int _connectTryIntervalSec = 5;

        public ApiClient(string monitoringServiceAddress,string processAlias,  IProviderApiObserver provider) {
            this._serviceUrl = monitoringServiceAddress;
            // Replaces every '.' with a look-alike dot character, so the alias sent with metrics
            // contains no ASCII period; a null alias throws here.
            this._processAlias = processAlias.Replace('.', '․');
            this._provider = provider;
            this._hubConnection = new HubConnectionBuilder().WithUrl($"http://{monitoringServiceAddress}/providerapi").Build();                      
            
            // When the server invokes this method, the data is sent back with a separate SendAsync
            // call rather than returned.
            this._hubConnection.On(ClientMethods.GetMonitoringData, () => this.GetMonitoringData());
            this._hubConnection.Closed += this._hubConnection_Closed;
            this._hubConnection.Reconnected += this._hubConnection_Reconnected;
        }

        public void Start(CancellationToken token) {
            this.InitConnectionWatcher(token);
        }

        public async Task GetMonitoringData() {
            try {
                var result = this._provider.ApiMonitoringData_GetAll();
                await this._hubConnection.SendAsync(ServerMethods.SendMonitoringData, result);
            }
            catch (Exception ex) {
                // The exception is caught and logged, so a failing observer or send never faults
                // the hub handler.
                this._provider.LogMessage("[Api client] - Error handle request 'get monitoring data' from server! " + ex.Message + " " + ex.InnerException?.Message);
            }
        }
                
        public async Task SendMonitoringData(MonitoringData data) {
            // Only the cached status is checked, and it can lag the real connection, so
            // InvokeAsync may still fail; that failure is logged, not thrown.
            if (this._connectionStatus == ConnectionStatus.Disconnected) {
                throw new Exception("Error. Сonnection to the server is not established!");
            }
            try {
                await this._hubConnection.InvokeAsync(ServerMethods.SendMonitoringData, data);
            }
            catch (Exception ex) {
                this._provider.LogMessage("[Api client] - Error send monitoring data! " + ex.Message + " " + ex.InnerException?.Message);
            }
        }

        public async Task SendProcessMetricsData(ProcessMetricsData data) {
            if (this._connectionStatus == ConnectionStatus.Disconnected) {
                throw new Exception("Error. Сonnection to the server is not established!");
            }
            try {
                // Wraps the metrics with this machine's name and the cleaned alias, and sends them
                // under the Ping server method.
                var ping = new MonitoringProcessMetrics() {
                    Workstation = Environment.MachineName,
                    ProcessName = this._processAlias,
                    Data = data
                };
                await this._hubConnection.InvokeAsync(ServerMethods.Ping, ping);
            }
            catch (Exception ex) {
                this._provider.LogMessage("[Api client] - Error send ping! " + ex.Message + " " + ex.InnerException?.Message);
            }
        }

        public ConnectionStatus Status => this._connectionStatus;

        public void InitConnectionWatcher(CancellationToken cancellationToken) {
            // Fire-and-forget: the task is not awaited, so each call starts another loop on the
            // same connection.
            Task.Run(async () => {
                try {
                    // Цикл наблюдения
                    while (!cancellationToken.IsCancellationRequested) {                    
                        if (this._hubConnection.State != HubConnectionState.Connected)   {
                            try {
                                this._provider.LogMessage("[Api client] - Try connect to server....");
                                await this._hubConnection.StartAsync();
                                this._provider.LogMessage("[Api client] - Connection to service " + this._serviceUrl + " successful");
                                this._connectionStatus = ConnectionStatus.Connected;
                            }
                            catch (Exception ex) {
                                this._connectionStatus = ConnectionStatus.Disconnected;
                                this._provider.LogMessage("[Api client] - Open connection error! " + ex.Message + " " + ex.InnerException?.Message);
                            }
                            // Waits five seconds after each attempt, whether or not it succeeded;
                            // cancellation during the wait ends the loop through the catch below.
                            await Task.Delay(this._connectTryIntervalSec * 1000, cancellationToken);
                        }
                        else {
                            // Sets the status back to Connected when the hub is connected but the
                            // field still says Disconnected.
                            if (this._connectionStatus == ConnectionStatus.Disconnected && this._hubConnection.State == HubConnectionState.Connected)
                                this._connectionStatus = ConnectionStatus.Connected;

                            await Task.Delay(1000, cancellationToken);
                        }
                    }
                }
                catch (OperationCanceledException) {
                }
                // After cancellation, stops the connection if it is still open.
                if (this._hubConnection.State == HubConnectionState.Connected)
                    await this._hubConnection.StopAsync();
            });
        }

        /// <summary>
        /// Only logs; the status field is not changed here or on close.
        /// </summary>
        private async Task _hubConnection_Reconnected(string arg) {
            this._provider.LogMessage("[Api client] - Connection is reconnected!");
            await Task.CompletedTask;
        }

        private async Task _hubConnection_Closed(Exception exception) {
            this._provider.LogMessage("[Api client] - Connection is closed!");
            await Task.CompletedTask;
        }
    }


}
