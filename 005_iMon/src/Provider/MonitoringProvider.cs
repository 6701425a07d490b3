/*
 * Keeps the in-process registry of monitored components and pushes their changes to a monitoring
 * server. Any object can be attached: MonitoringComponent instances are used directly, other
 * objects get a wrapping component that is found later through their hash code, and Guids resolve
 * through the id map. UpdateMonitoringComponent is the hub: it registers the component, links
 * parents declared by global name (children are queued until that parent arrives), updates
 * MonitoringItemsCache and can send a one-item delta. Without a server address no ApiClient
 * exists, so Start does nothing and sends are dropped while the cache still fills. A background
 * loop also sends process metrics every six seconds while connected.
 */
#nullable enable
using iMon.API;
using iMon.API.DataContext;
using iMon.Provider.API;
using iMon.Provider.Common;
using iMon.Provider.Models;
using System.Reflection;
using iMon.Provider.ProcessMetrics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;

namespace iMon.Provider
{
    public class MonitoringProvider : IMonitoringProvider, IProviderApiObserver
    {
        /// <summary>
        /// Root component for the whole process, created in each constructor. A null object lookup,
        /// SendError without an id, and AddMonitoringComponent with neither object nor name all
        /// fall back to it.
        /// </summary>
        public static MonitoringComponent? _processMonComp = null;
        private iMonProviderSettings _settings;
        /// <summary>
        /// Most recently constructed provider, exposed through Instance.
        /// </summary>
        private static MonitoringProvider? _instance;
        private readonly MonitoringItemsCache _monitoringCache = new MonitoringItemsCache();
        /// <summary>
        /// Maps a global name to a component id; a later registration under the same name replaces
        /// the earlier id.
        /// </summary>
        private readonly Dictionary<string, Guid> _componentGlobalNames = new Dictionary<string, Guid>();
        /// <summary>
        /// Maps a parent global name to the ids of components that named that parent before it was
        /// registered; a name's entry is removed once that parent is registered.
        /// </summary>
        private readonly Dictionary<string, List<Guid>> _componentsWaitParentBind = new Dictionary<string, List<Guid>>();

        /// <summary>
        /// Maps the hash code of a plain attached object to the id of its wrapping component.
        /// </summary>
        private readonly Dictionary<int, Guid> _objectsUnderMonitoringIdList = new Dictionary<int, Guid>();
        /// <summary>
        /// Maps an id to its component for everything passed through UpdateMonitoringComponent;
        /// Guid lookups use this map.
        /// </summary>
        private readonly Dictionary<Guid, IMonitoringComponent> _monitoringComponents = new Dictionary<Guid, IMonitoringComponent>();
        /// <summary>
        /// Null when ServiceHostAddress normalizes to empty; every server path checks for this.
        /// </summary>
        private readonly ApiClient? _apiClient;
        private Logger _logger;
        /// <summary>
        /// Only the parameterless Start creates this, so Stop cancels work started that way and not
        /// a token passed to Start(token).
        /// </summary>
        private CancellationTokenSource _mainTaskCancellationTokenSource;
        private ProcessMetricsManager? _metricsManager;
        /// <summary>
        /// Entry assembly version, left empty when it can't be read.
        /// </summary>
        private readonly string _appVersion = string.Empty;

        public Logger Logger => _logger;
        public static MonitoringProvider Instance => _instance;

        /// <summary>
        /// The steps run in this order: the logger and metrics manager are built first,
        /// ProcessAlias is given its default before ApiClient receives it, and the process root is
        /// created last through UpdateMonitoringComponent.
        /// </summary>
        public MonitoringProvider(iMonProviderSettings settings)
        {
            _settings = settings;
            _instance = this;

            try
            {
                var version = Assembly.GetEntryAssembly().GetName().Version;
                _appVersion = $"{version.Major}.{version.Minor}.{version.Build}";
                if (version.Revision > 0)
                {
                    _appVersion += $".{version.Revision}";
                }
            }
            catch
            {
            }

            _logger = new Logger();
            _metricsManager = new ProcessMetricsManager(_logger);


            if (!settings.ProcessAlias.Any())
            {
                // An empty alias falls back to the current process name before it is handed to
                // ApiClient.
                settings.ProcessAlias = System.Diagnostics.Process.GetCurrentProcess().ProcessName ?? "";
            }

            var address = NormalizeAddress(settings.ServiceHostAddress);

            // An empty normalized address means no client, and the provider then only fills the
            // local cache.
            if (address.Any())
            {
                _apiClient = new ApiClient(address, settings.ProcessAlias, this);
            }

            InitProcessComp();
        }

        private void InitProcessComp()
        {
            // The root has no attached object and an empty name. This keeps it out of component
            // tags and out of status lists in full data. It is cached but not sent.
            _processMonComp = new MonitoringComponent(null, string.Empty, "", MonitoringItemStatus.Active);
            UpdateMonitoringComponent(_processMonComp, false);
        }

        public void Start()
        {
            // Calling Start again cancels the previous run's token before the new run starts.
            if (_mainTaskCancellationTokenSource != null)
            {
                _mainTaskCancellationTokenSource.Cancel();
            }

            _mainTaskCancellationTokenSource = new CancellationTokenSource();
            Start(_mainTaskCancellationTokenSource.Token);
        }

        public void Start(CancellationToken cancellationToken)
        {
            // Without a client, neither the connection nor the metrics loop is started.
            if (_apiClient == null)
            {
                return;
            }

            _apiClient?.Start(cancellationToken);

            StartSendMetricsTask(cancellationToken);
        }

        public void Stop()
        {
            if (_mainTaskCancellationTokenSource != null)
            {
                _mainTaskCancellationTokenSource.Cancel();
            }

        }

        /// <summary>
        /// Steps run in this order: register the component in the id map, record its global name
        /// and reattach any children waiting for it, update the cache, then resolve this item's own
        /// parent by global name. Example: child C with ParentGlobalName "db" is added before "db"
        /// exists, so it is queued under "db". When a component with GlobalName "db" is later
        /// updated, C's cached parent is set to that component and the queue entry is removed.
        /// </summary>
        public void UpdateMonitoringComponent(object obj, bool sendToServer = false)
        {
            #region получаем IMonitoringComponent
            var monitoringComponent = GetMonitoringComponent(obj);
            // A plain object that was never attached has no component, so nothing is updated.
            if (monitoringComponent == null)
            {
                return;
            }

            if(!_monitoringComponents.ContainsKey(monitoringComponent.Id))
            {
                _monitoringComponents.Add(monitoringComponent.Id, monitoringComponent);
            }
            #endregion

            try
            {
                #region Глобальное имя
                if (monitoringComponent.GlobalName.Any())
                {
                    _componentGlobalNames[monitoringComponent.GlobalName] = monitoringComponent.Id;

                    _componentsWaitParentBind.TryGetValue(monitoringComponent.GlobalName, out var children);

                    //если есть компоненты которые ждали родительского компонента с таким глобальным именем - подключаем
                    if (children != null)
                    {
                        foreach (var child in children)
                        {
                            _monitoringCache.UpdateParent(child, monitoringComponent.Id);
                        }

                        _componentsWaitParentBind.Remove(monitoringComponent.GlobalName);
                    }
                }

                #endregion

                var item = _monitoringCache.Update(monitoringComponent);

                if (item != null)
                {
                    #region связь с родительским компонентом по его глобальному имени
                    // Only items that have no parent id are bound by global name, so an explicitly
                    // set parent wins over ParentGlobalName.
                    if (!item.Parent.HasValue && monitoringComponent.ParentGlobalName.Any())
                    {
                        if (_componentGlobalNames.ContainsKey(monitoringComponent.ParentGlobalName))
                        {
                            item.Parent = _componentGlobalNames[monitoringComponent.ParentGlobalName];
                        }
                        else
                        {
                            //родительский компонент еще не добавлен - ждет его
                            _componentsWaitParentBind.TryGetValue(monitoringComponent.ParentGlobalName, out var children);
                            // Several children may wait on the same name, and each is appended to
                            // the shared list.
                            if (children != null)
                            {
                                children.Add(monitoringComponent.Id);
                            }
                            else
                            {
                                _componentsWaitParentBind.Add(monitoringComponent.ParentGlobalName, new List<Guid>() { monitoringComponent.Id });
                            }
                        }
                    }
                    #endregion
                }


                //отправить на сервер только измененное
                if (sendToServer)
                {
                    // The delta carries identity, properties and only the newest status; messages
                    // and errors go out through SendMessage and SendError instead.
                    var data = new MonitoringItem
                    {
                        Id = item.Id,
                        Folder = item.Folder,
                        Name = item.Name,
                        Parent = item.Parent,
                        UpdateDate = DateTime.Now,
                        Properties = item.Properties
                    };

                    if (item.Status.Count > 0)
                    {
                        data.Status = new List<ComponentStatus>() { item.Status.Last() };
                    }

                    SendMonitoringData(data);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so the caller carries on.
                this.Logger.SendMessage("Update monitoring component error!", ex);
            }
        }

        /// <summary>
        /// With a component id, the message is stored in the cache and sent only when the cache
        /// knows that id. Without an id, it goes straight to the server in an item with an empty id
        /// and no name.
        /// </summary>
        public void SendMessage(string message, Guid? componentId = null)
        {
            if (componentId.HasValue)
            {
                var item = _monitoringCache.AddMessage(componentId.Value, message);
                if (item != null)
                {

                    SendMonitoringData(new MonitoringItem
                    {
                        Id = componentId.Value,
                        Folder = item.Folder,
                        Name = item.Name,
                        Parent = item.Parent,
                        UpdateDate = DateTime.Now,
                        Messages = new List<ComponentLogMessage>() { new ComponentLogMessage() { Message = message } }
                    });

                }
            }
            else
            {
                SendMonitoringData(new MonitoringItem
                {
                    Messages = new List<ComponentLogMessage>() { new ComponentLogMessage() { Message = message } }
                });
            }


        }

        public void SendError(string message, Guid? componentId = null)
        {

            // A missing id means the process root, so errors without an id are recorded on the
            // root.
            if (componentId == null)
            {
                componentId = _processMonComp.Id;
            }
            // A send happens only for an id the cache knows; the payload carries this one error,
            // not the stored history.
            var item = _monitoringCache.AddError(componentId.Value, message);
            if (item != null)
            {
                SendMonitoringData(new MonitoringItem()
                {
                    Id = componentId.Value,
                    Folder = item.Folder,
                    Name = item.Name,
                    Parent = item.Parent,
                    UpdateDate = DateTime.Now,
                    Properties = item.Properties,
                    Errors = new List<ComponentLogMessage>() { new ComponentLogMessage() { Message = message } }
                });
            }
        }


        /// <summary>
        /// Clears every index that refers to the component: the cache, the id map, each hash-code
        /// mapping to its id, and its global name.
        /// </summary>
        public void RemoveMonitoringComponent(object obj)
        {
            if (obj == null)
            {
                return;
            }

            var monitoringComponent = GetMonitoringComponent(obj);
            if (monitoringComponent != null)
            {
                _monitoringCache.Remove(monitoringComponent.Id);
                _monitoringComponents.Remove(monitoringComponent.Id);
                foreach (var key in _objectsUnderMonitoringIdList.Where(x => x.Value == monitoringComponent.Id).Select(x => x.Key).ToList())
                {
                    _objectsUnderMonitoringIdList.Remove(key);
                }
                // The global name is released only while it still points at this component,
                // because a later component may have taken it over.
                if (monitoringComponent.GlobalName.Any() && _componentGlobalNames.TryGetValue(monitoringComponent.GlobalName, out var id) && id == monitoringComponent.Id)
                {
                    _componentGlobalNames.Remove(monitoringComponent.GlobalName);
                }
            }
        }

        /// <summary>
        /// Creates a component with no attached object and sets its folder path and parent with
        /// false. Only the final UpdateMonitoring call gets true. Returns the new id.
        /// </summary>
        public Guid AddFolder(IMonitoringComponent parent, string path)
        {
            var monitoringComponent = new MonitoringComponent(null, "", "");
            monitoringComponent.Monitoring_SetFolder(path, false);
            monitoringComponent.Monitoring_SetParent(parent, false);
            monitoringComponent.UpdateMonitoring(true);
            return monitoringComponent.Id;
        }

        /// <summary>
        /// Resolution order: null gives the process root, a component is returned as it is, a Guid
        /// is looked up in the id map, and any other object is looked up by hash code. Anything
        /// unregistered gives null.
        /// </summary>
        public IMonitoringComponent? GetMonitoringComponent(object? obj)
        {
            if (obj == null)
            {
                return _processMonComp;
            }

            if (obj is IMonitoringComponent)
            {
                return (obj) as IMonitoringComponent;
            }

            if (obj is Guid)
            {
                _monitoringComponents.TryGetValue((Guid)obj, out var mon);
                return mon;
            }

            _objectsUnderMonitoringIdList.TryGetValue(obj.GetHashCode(), out var value);
            // A missing key leaves value as Guid.Empty, which is treated as not found.
            if (value != Guid.Empty)
            {
                _monitoringComponents.TryGetValue(value, out var monitoringComponent);
                return monitoringComponent;
            }

            return null;
        }


        /// <summary>
        /// Builds a snapshot of every cached item with IsFullData true, unlike the one-item deltas
        /// sent elsewhere.
        /// </summary>
        public MonitoringData ApiMonitoringData_GetAll()
        {
            var monitoringItems = _monitoringCache.GetAll();
            var result = new MonitoringData();

            foreach (var item in monitoringItems)
            {
                // Each item is locked while its lists are copied; this only keeps out writers that
                // lock the same item.
                lock (item)
                {
                    var data = new MonitoringDataItem
                    {
                        Id = item.Id,
                        Messages = item.Messages.Select(x => new MonitoringMessage { Date = x.Date, Message = x.Message }).ToList(),
                        Errors = item.Errors.Select(x => new MonitoringMessage { Date = x.Date, Message = x.Message }).ToList(),
                        Additions = item.Additions,
                        Name = item.Name,
                        Tag = GetComponentTag(item),
                        Properties = item.Properties
                    };

                    // Status history is included only for named items, so the unnamed process root
                    // reports none.
                    if (item.Name.Any())
                    {
                        foreach (var status in item.Status)
                        {
                            data.Status.Add(new MonitoringStatus { Date = status.Date, Status = status.Status });
                        }
                    }

                    result.Data.Add(data);
                }
            }

            result.IsFullData = true;
            return result;
        }

        public MonitoringItem? GetMonitoringComponentById(Guid id)
        {
            return _monitoringCache.GetById(id);
        }

        /// <summary>
        /// A null id boxes to a null object, so GetMonitoringComponent returns the process root; a
        /// Guid resolves through the id map.
        /// </summary>
        public void SendStatus(MonitoringItemStatus status, Guid? id = null, bool send = true)
        {
            var comp = GetMonitoringComponent(id);
            comp.Monitoring_SetStatus(status, send);
        }

        /// <summary>
        /// There are four cases. No object and no name returns the process root. No object with a
        /// name makes a new free-standing component. A MonitoringComponent is reused. Any other
        /// object gets a new wrapping component that carries globalName. Parent and display name
        /// are set without sending, then a single UpdateMonitoringComponent call caches the
        /// component and sends it when send is true.
        /// </summary>
        public IMonitoringComponent AddMonitoringComponent(
            object? obj = null,
            IMonitoringComponent parent = null,
            string displayName = "",
            string globalName = "",
            bool send = false)
        {
            if (obj == null && displayName == "")
            {
                return _processMonComp;
            }

            MonitoringComponent monitoringComponent;
            if (obj == null)
            {
                monitoringComponent = new MonitoringComponent();
            }
            else if (obj is MonitoringComponent)
            {
                monitoringComponent = obj as MonitoringComponent;
            }
            else
            {
                monitoringComponent = new MonitoringComponent(obj, "", globalName);
                // Registers the mapping before the update so later lookups by the same object find
                // this component; adding the object again maps it to the new component.
                _objectsUnderMonitoringIdList[obj.GetHashCode()] = monitoringComponent.Id;
            }

            if (parent != null)
            {
                monitoringComponent.Monitoring_SetParent(parent, false);
            }

            if (displayName != string.Empty)
            {
                monitoringComponent.Monitoring_SetDisplayName(displayName, false);
            }

            //монитор добавит в кэш и отправит на сервер
            UpdateMonitoringComponent(monitoringComponent, send);

            return monitoringComponent;
        }

        /// <summary>
        /// Turns "host[:port]" into "host:port" with a default port of 55851. "srv" gives
        /// "srv:55851", "srv:8080" gives "srv:8080", and "" or ":8080" give an empty string, which
        /// means no server.
        /// </summary>
        public static string NormalizeAddress(string address)
        {
            var strings = address.Split(':');
            string host = string.Empty;
            int port = 55851;

            if (strings.Length > 0)
            {
                host = strings[0];
            }

            if (strings.Length > 1)
            {
                int.TryParse(strings[1], out port);
            }

            if (host == string.Empty)
            {
                return string.Empty;
            }

            return string.Format("{0}:{1}", host, port);
        }

        /// <summary>
        /// The sampler runs every SendMetricsIntervalMs, while this loop sends the latest values
        /// every 6000 ms; a send can repeat a sample or pass over some.
        /// </summary>
        private void StartSendMetricsTask(CancellationToken token)
        {
            _metricsManager.Start(_settings.SendMetricsIntervalMs, token);

            Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        // Metrics are sent only while connected; ticks while disconnected are
                        // skipped, not queued.
                        if (_apiClient != null && _apiClient.Status == ConnectionStatus.Connected)
                        {
                            var metricsData = new ProcessMetricsData();
                            metricsData.AppVersion = _appVersion;
                            metricsData.CpuUsage = _metricsManager.CurrentMetrics.CpuUsage;
                            metricsData.MemoryUsage = _metricsManager.CurrentMetrics.MemoryUsage;
                            metricsData.Uptime = _metricsManager.CurrentMetrics.ProcessUptime;

                            await _apiClient.SendProcessMetricsData(metricsData);
                        }
                    }
                    catch (Exception)
                    {
                        //ignore
                    }

                    // Cancellation makes this delay throw, which ends the loop task.
                    await Task.Delay(6000, token);
                }
            });
        }

        /// <summary>
        /// Nothing is sent without a client or while disconnected. The send itself runs on the
        /// thread pool, so the caller does not wait on the network.
        /// </summary>
        private void SendMonitoringData(MonitoringItem item)
        {
            if (_apiClient == null)
            {
                return;
            }

            if (_apiClient.Status == ConnectionStatus.Connected)
            {
                Task.Run(async () =>
                {
                    try
                    {
                        var data = new MonitoringDataItem()
                        {
                            Id = item.Id,
                            Name = item.Name,
                            Tag = GetComponentTag(item),

                            Messages = item.Messages.Select(x => new MonitoringMessage { Date = x.Date, Message = x.Message })
                            .ToList(),
                            Additions = item.Additions,

                            Errors = item.Errors.Select(x => new MonitoringMessage { Date = x.Date, Message = x.Message })
                            .ToList(),

                            Properties = item.Properties
                        };
                        foreach (var status in item.Status)
                        {
                            if (Enum.TryParse<MonitoringItemStatus>(status.Status.ToString(), out var monitoringStatus))
                            {
                                data.Status.Add(new MonitoringStatus { Date = status.Date, Status = status.Status });
                            }
                        }

                        // Wrapped as a partial update (IsFullData false) that holds just this one
                        // item.
                        var result = new MonitoringData
                        {
                            Data = new List<MonitoringDataItem>() { data },
                            IsFullData = false
                        };

                        await _apiClient.SendMonitoringData(result);
                    }
                    catch (Exception ex)
                    {
                        this.Logger.SendMessage("Send monitoring data error!", ex);
                    }
                });
            }
        }

        /// <summary>
        /// Joins the ancestor tag, the folder segments and the name with "%%". Example: item "conn"
        /// in folder "a/b" has parent "svc", which has no parent. The list starts as [conn]; b and
        /// then a are each inserted at the front, giving [a, b, conn]. Prepending the parent's tag
        /// "svc" gives "svc%%a%%b%%conn".
        /// </summary>
        private string GetComponentTag(MonitoringItem item)
        {
            var list = new List<string>();
            // An empty name adds nothing, so a nameless item's tag holds only its folder and
            // ancestry.
            if (item.Name.Count() > 0)
            {
                list.Add(item.Name);
            }
            if (item.Folder.Any())
            {
                item.Folder.Split(new char[] { '/' }).Reverse().ToList().ForEach(x => { list.Insert(0, x); });
            }

            var parent = item.Parent;
            while (parent != null)
            {
                var parentItem = _monitoringCache.GetById(parent.Value);

                // Climbing stops at an ancestor no longer (or not yet) cached and at the first
                // unnamed ancestor, which keeps the unnamed process root out of tags.
                if (parentItem == null || !parentItem.Name.Any())
                {
                    break;
                }

                // The parent's own full tag is prepended; it already holds the parent's ancestry,
                // so climbing ends here.
                list.Insert(0, GetComponentTag(parentItem));
                break;
            }

            return string.Join("%%", list);

        }

        /// <summary>
        /// Writes to the provider's logger only; nothing goes to the server.
        /// </summary>
        public void LogMessage(string message)
        {
            this.Logger.SendMessage(message);
        }
    }
}
