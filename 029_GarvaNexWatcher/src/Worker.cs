using System.Collections.Concurrent;
using System.Drawing;
using System.Net;
using iMon.Provider;
using iMon.Provider.Models;
using iMon.Provider.Common;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using GarvaNex.Common.Constants;
using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Models;
using GarvaNex.Common.Services;
using GarvaNex.LunaAceTerminal;
using GarvaNex.Watcher.Models;
using GarvaNex.Watcher.Services;
using SkiaSharp;
using AccessPoint = GarvaNex.Common.Constants.AccessPoint;
using Logger = GarvaNex.Common.Services.Logger;

using Timer = System.Timers.Timer;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;

namespace GarvaNex.Watcher
{
    /// <summary>
    /// Hosts the whole pipeline and implements the host's start/stop contract. StartAsync passes
    /// this instance to the external terminal listener as its IFaceTerminal, so that listener can
    /// call back into the class. All state lives in instance fields shared by timer callbacks,
    /// receiver events, timeout worker threads and recognition events, which can run on different
    /// threads.
    /// </summary>
    public class Worker : IHostedService, IFaceTerminal
    {
        #region Private fields

        /// <summary>
        /// Service-wide log for startup, shutdown and errors not tied to a single access point.
        /// </summary>
        private readonly Logger _logger;
        /// <summary>
        /// Separate log created under the name "AccessPoint". Calls through LogAccessPoint tag each
        /// entry with the access point name, so per-door traces stay apart from service messages.
        /// </summary>
        private readonly Logger _loggerAccessPoint;

        /// <summary>
        /// Assembly name of the face recognition plugin, filled by LoadConfiguration. When it is
        /// empty, InitFaceRecognition loads nothing and _faceRecognition stays null, which
        /// MonitorElapsed reports as NO_DATA for the API component.
        /// </summary>
        private string _faceRecognitionName = string.Empty;
        /// <summary>
        /// File name of the access point table, resolved against the executable's folder when
        /// StartAsync hands it to LoadAccessPoints.
        /// </summary>
        private string _accessPointsDictionaryName = string.Empty;
        /// <summary>
        /// Host address that InitMonitorProvider places into the monitoring provider settings.
        /// </summary>
        private string _monitorProviderHostAddress = string.Empty;
        /// <summary>
        /// Folder name that every DisplayService.Display call receives; this class only forwards
        /// it.
        /// </summary>
        private string _vkvUserScreenPicturesFolderName = string.Empty;
        /// <summary>
        /// When false, InitWebSocketNotifier returns at once, _notifier stays null and
        /// SendNotifierEvent does nothing.
        /// </summary>
        private bool _webSocketNotifierEnabled;
        /// <summary>
        /// Set from each connection-state event as the inverse of IsConnect. While it is true,
        /// OnCardReceived sends ordinary cards through the Emergency bypass and MonitorElapsed
        /// shows the events component as NO_DATA. DisplayWelcomeActions also checks it when
        /// choosing which fallback to log.
        /// </summary>
        private bool _isRecognitionEventsProviderConnectionLost;

        /// <summary>
        /// Shared period for both timers. InitTimers multiplies it by 1000, giving 5000 ms between
        /// the end of one run and the start of the next.
        /// </summary>
        private readonly int _monitorTimerIntervalSec = 5;

        /// <summary>
        /// Holds one IDisplay per terminal assembly name, created while loading access points, so
        /// every access point naming that assembly shares the same instance. Display calls use the
        /// indexer, so an access point whose terminal assembly did not load throws
        /// KeyNotFoundException, which the calling handlers catch and report.
        /// </summary>
        private readonly Dictionary<string, IDisplay> _displays = new();
        /// <summary>
        /// Greeting templates keyed by access point name, not by assembly. Only access points with
        /// a VkvGreetingTemplateDataFileName get an entry; the others fall back to the plain
        /// Welcome screen.
        /// </summary>
        private readonly Dictionary<string, TallerioTemplate?> _screenTemplates = new();
        /// <summary>
        /// Holds one ACS device object per AcsDeviceDll name, shared by all access points that name
        /// it. Card-code senders look it up by indexer inside their own try blocks.
        /// </summary>
        private readonly Dictionary<string, IAcsDevice> _acsDevices = new();

        /// <summary>
        /// Access points keyed by their configured name. StartAsync replaces the whole dictionary
        /// with the result of LoadAccessPoints, and most handlers treat a missing key as an event
        /// to skip.
        /// </summary>
        Dictionary<string, AccessPoint> _accessPoints = new();

        // GLOBAL LOCK OBJECTS
        Dictionary<string, object> _accessPointsLocks = new();

        // SERVICES
        private WebSocketNotifier? _notifier;
        /// <summary>
        /// Created only when InitTerminals finds Vkv or emulator terminals. It raises connection
        /// and streaming reports that MonitoringEvent turns into terminal statuses.
        /// </summary>
        private IDisplayMonitoring? _displayMonitoring;
        /// <summary>
        /// Receiver built over the loaded access point dictionary. InitEventsReceiver starts it and
        /// StopAsync stops it.
        /// </summary>
        private NetWiegandEventsReceiver? _netWiegandEventsReceiver;
        /// <summary>
        /// Exists only when at least one access point has a terminal token. StartAsync starts it on
        /// a thread-pool task and StopAsync stops it.
        /// </summary>
        private LunaAceTerminal.LunaAceTerminal? _lunaAceTerminalListener;
        /// <summary>
        /// Face recognition API object from the plugin assembly. It is null when no plugin is
        /// configured or creation failed, and each caller checks for null before using it.
        /// </summary>
        private IFaceRecognition? _faceRecognition;
        /// <summary>
        /// Event source from the same plugin. Its recognition and connection-state events drive
        /// OnFaceRecognitionEvent and RecognitionEvents_OnConnectionStateEvent.
        /// </summary>
        private IRecognitionEvents? _recognitionEvents;

        // TIMERS
        private Timer? _monitorTimer;
        /// <summary>
        /// License check timer. AutoReset is off, so LicenseElapsed restarts it after each check.
        /// </summary>
        private Timer? _licenseTimer;

        /// <summary>
        /// Starts true, is set from LicenseManager at the top of StartAsync, and is then refreshed
        /// by LicenseElapsed. While it is false, handlers log or drop their events and
        /// MonitorElapsed only reschedules itself.
        /// </summary>
        private bool _isLicenseOk = true;

        #endregion

        #region Monitoring fields

        /// <summary>
        /// Folder label that groups ACS device and terminal components, with the unescaped access
        /// point name appended, e.g. "Access Points/Gate.1".
        /// </summary>
        private const string _monitoringAcsDeviceFolderName = "Access Points";
        private const string _monitoringAcsDeviceName = "AcsDevice";
        private const string _monitoringTerminalName = "Terminal";

        /// <summary>
        /// Component keys for ACS devices. {0} receives the access point name with every "."
        /// replaced by "{dot}", so "Gate.1" becomes "Access Points.Gate{dot}1.AcsDevice". Every
        /// place that builds these keys applies the same escaping, so they must stay in step.
        /// </summary>
        private const string _monitoringAcsDeviceTemplate = "Access Points.{0}.AcsDevice";
        /// <summary>
        /// Terminal counterpart of the device key: "Gate.1" becomes "Access
        /// Points.Gate{dot}1.Terminal". MonitoringEvent and SendAccessPointError depend on this
        /// exact form.
        /// </summary>
        private const string _monitoringTerminalTemplate = "Access Points.{0}.Terminal";

        /// <summary>
        /// Display names of the two recognition child components created in InitMonitorProvider.
        /// </summary>
        private const string _monitoringRecognitionEvents = "Recognition Events";
        private const string _monitoringRecognitionApi = "Recognition API";
        private const string _monitoringRecognitionName = "Recognition";
        /// <summary>
        /// Property name on the root component that LicenseElapsed fills with "OK" or "Fail".
        /// </summary>
        private const string _monitoringLicenseName = "License";

        private const string _monitoringNotifierFolderName = "Notifier";
        private const string _monitoringNotifierServer = "Server";

        /// <summary>
        /// Provider created and started by InitMonitorProvider; all components below hang off its
        /// root component.
        /// </summary>
        private MonitoringProvider? _monitoringProvider;
        /// <summary>
        /// Root component. Startup, license and general errors set its status, and the child
        /// components are parented to it.
        /// </summary>
        private IMonitoringComponent? _monitoringComponent;
        private IMonitoringComponent? _monitoringRecognitionEventsComponent;
        private IMonitoringComponent? _monitoringRecognitionApiComponent;
        /// <summary>
        /// Created only if the notifier already exists when InitMonitorProvider runs, which is why
        /// StartAsync calls InitWebSocketNotifier first.
        /// </summary>
        private IMonitoringComponent? _monitoringNotifierServerComponent;

        /// <summary>
        /// ACS device components keyed by the templated device name. They are filled at startup
        /// and, when missing, by MonitorElapsed and NetwiegandWatchDogReceived, which lock the
        /// dictionary while adding.
        /// </summary>
        private readonly Dictionary<string, IMonitoringComponent> _monitoringAcsDeviceComponents = new();
        /// <summary>
        /// Terminal components keyed by the templated terminal name. Only
        /// SendInitialAccessPointsMonitoringStatus adds to it, and only for access points with a
        /// TerminalIP.
        /// </summary>
        private readonly Dictionary<string, IMonitoringComponent> _monitoringTerminalsComponents = new();

        #endregion

        /// <summary>
        /// Module name checked through LicenseManager at startup and on every license tick.
        /// </summary>
        private readonly string _licenseModuleName = "HtBioMainFeature";

        /// <summary>
        /// Only the two loggers are set here; devices, services, monitoring and timers are all
        /// created in StartAsync.
        /// </summary>
        public Worker(Logger logger)
        {
            _logger = logger;
            _loggerAccessPoint = new Logger("AccessPoint");
        }

        /// <summary>
        /// Runs every initialisation step in sequence inside one try block. An exception from any
        /// step skips the remaining steps, is logged, and marks the root monitoring component FAIL
        /// if it already exists. The method does not rethrow, so the host sees a completed start
        /// even then.
        /// </summary>
        public async Task StartAsync(CancellationToken cancellationToken)
        {
            try
            {
                // Version parts are read with null-conditional access, so a missing version prints
                // empty parts, as in "v..".
                var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                _logger.Write(LogType.INF, $"Service 'GarvaNex.Watcher' startup (v{version?.Major}.{version?.Minor}.{version?.Build})...");

                // ШАБЛОН ДЛЯ ДЕБАГА
                AppDomain.CurrentDomain.UnhandledException += (s, ex) =>
                {
                    // Logs the sender and the exception object for any exception that reaches the
                    // AppDomain unhandled; this handler only logs and cannot keep the process from
                    // terminating.
                    _logger.Write(LogType.ERR, $"Sender:{s}. Exception:{ex.ExceptionObject}");
                };

                // The license is read once before anything else, so handlers attached later
                // already see the right value.
                _isLicenseOk = LicenseManager.GetLicenseInfo(_licenseModuleName).IsOk;

                // Must run before the other steps, because the notifier switch, monitoring host,
                // access point file name and recognition plugin name that they read all come from
                // here.
                LoadConfiguration();
                
                // InitDatabase rethrows a migration failure, which skips every later step. The
                // monitoring provider does not exist yet, so that failure reaches only the log.
                await InitDatabase();

                // Runs before InitMonitorProvider because the notifier monitoring component is
                // created only when _notifier is already set.
                InitWebSocketNotifier();

                // Creates the root component that later steps report errors to; errors raised
                // before this point reach only the log.
                InitMonitorProvider();

                // Loading also fills _displays, _acsDevices and _screenTemplates, which the
                // handlers later read by indexer.
                _accessPoints = LoadAccessPoints(_accessPointsDictionaryName);
                // Builds one lock object per access point key right after loading. StartSession
                // locks on them, and every DisplayService call receives the matching one.
                _accessPointsLocks = _accessPoints.Keys.ToDictionary(i => i, i => new object());

                // Needs the loaded access points to decide which terminals to monitor.
                InitTerminals();

                // Attaches the handlers to the static NetwiegandReceiver events and starts the
                // receiver, so card and sensor events can arrive from here on, before face
                // recognition is set up.
                InitEventsReceiver();

                // Static TimeOutWorker events. Their handlers receive the AccessPoint whose wait
                // timed out.
                TimeOutWorker.OnAccessGrantedTimeOut += OnAccessGrantedTimeout;
                TimeOutWorker.OnAccessGrantedGatewayTimeOut += TimeOutWorker_OnAccessGrantedGatewayTimeOut;

                // Face recognition starts after card events are already live. Until it finishes,
                // _faceRecognition is null and the steps that depend on it skip it.
                await InitFaceRecognition();

                // Needs both the root component and the loaded access points. It creates the
                // per-device and per-terminal components that MonitoringEvent and the error
                // reporting later index.
                SendInitialAccessPointsMonitoringStatus();

                // Timers start last, so the first monitoring and license ticks fire about five
                // seconds after the rest of startup.
                InitTimers();

                // External terminals are the access points with a non-empty TerminalToken, and the
                // listener gets a name-to-token map of just those.
                if (_accessPoints.Any(item => item.Value.IsExternalTerminal))
                {
                    _lunaAceTerminalListener = new LunaAceTerminal.LunaAceTerminal(this, _accessPoints.Values.Where(i => i.IsExternalTerminal).ToDictionary(i => i.Name, i => i.TerminalToken));

                    // Not awaited. The cancellation token only keeps the task from being scheduled
                    // if cancellation is already requested, and failures inside Start are not
                    // observed here.
                    _ = Task.Run(() => _lunaAceTerminalListener.Start(), cancellationToken);
                }

                _logger.Write(LogType.INF, "Service started");
            }
            catch (Exception ex)
            {
                var message = $"Failed to start service: {ex.Message}";
                _logger.Write(LogType.ERR, message, ex);

                // Null-conditional because a failure before InitMonitorProvider leaves the
                // component null.
                _monitoringComponent?.Monitoring_SendError(message);
                _monitoringComponent?.Monitoring_SetStatus(MonitoringItemStatus.FAIL);
            }
        }

        /// <summary>
        /// Applies pending database migrations through a DatabaseService that is disposed at the
        /// end of the method. Any failure is logged, reported and rethrown, so StartAsync stops.
        /// </summary>
        private async Task InitDatabase()
        {
            try
            {
                using var db = new DatabaseService();

                await db.MigrateAsync();

                _logger.Write(LogType.INF, "Database migration completed successful.");
            }
            catch (Exception e)
            {
                _logger.Write(LogType.ERR, "Database migration failed", e);

                _monitoringComponent?.Monitoring_SendError("Database migration failed: " + e.Message);
                _monitoringComponent?.Monitoring_SetStatus(MonitoringItemStatus.FAIL);

                throw;
            }
        }

        /// <summary>
        /// Starts display monitoring only for access points whose TerminalDll starts with "Vkv" or
        /// contains "Emulator". If there are none, it returns without loading anything and
        /// _displayMonitoring stays null.
        /// </summary>
        private void InitTerminals()
        {
            try
            {
                var accessPoints = _accessPoints.Where(i => i.Value.RecognitionSettings.TerminalDll.StartsWith("Vkv") 
                                                            || i.Value.RecognitionSettings.TerminalDll.Contains("Emulator"))
                    .ToDictionary(item => item.Key, item => item.Value);

                if (accessPoints.Count <= 0)
                {
                    return;
                }

                // Loaded by assembly name. A null result is logged and leaves terminal monitoring
                // absent.
                var assemblyMonitoring = AssembliesService.LoadAssembly("TalleRioCommon");

                if (assemblyMonitoring != null)
                {
                    // Takes the first type in the assembly that implements IDisplayMonitoring and
                    // passes the filtered access point dictionary to its constructor. If no type
                    // matches, First throws and the catch below reports it.
                    _displayMonitoring = Activator.CreateInstance(assemblyMonitoring.GetTypes().First(t => t.GetInterfaces().Contains(typeof(IDisplayMonitoring))), accessPoints) as IDisplayMonitoring;

                    if (_displayMonitoring != null)
                    {
                        // Reports are forwarded to MonitoringEvent, which writes them to the
                        // terminal components.
                        _displayMonitoring.OnMonitoringEvent += (e) => MonitoringEvent(e);
                        _displayMonitoring.Start();

                        _logger.Write(LogType.TRC, "Terminals monitoring initialized successfully");
                    }
                    else
                    {
                        _logger.Write(LogType.ERR, "Failed to create instance TalleRioCommon");
                    }
                }
                else
                {
                    _logger.Write(LogType.ERR, "Failed to load TalleRioCommon assembly");
                }
            }
            catch (Exception e)
            {
                _logger.Write(LogType.ERR, "Failed to initialize terminals monitoring", e);

                _monitoringComponent?.Monitoring_SendError("Terminals initialisation failed");
                _monitoringComponent?.Monitoring_SetStatus(MonitoringItemStatus.FAIL);
            }
        }

        /// <summary>
        /// Loads the recognition plugin named in configuration and builds its API object and its
        /// event source from the first types implementing each interface. It then hooks the events
        /// and starts the source.
        /// </summary>
        private async Task InitFaceRecognition()
        {
            try
            {
                // Both recognition components go to STAND_BY before any early return, so a service
                // without a plugin shows standby until MonitorElapsed updates them.
                _monitoringRecognitionEventsComponent?.Monitoring_SetStatus(MonitoringItemStatus.STAND_BY);
                _monitoringRecognitionApiComponent?.Monitoring_SetStatus(MonitoringItemStatus.STAND_BY);

                if (string.IsNullOrEmpty(_faceRecognitionName))
                {
                    return;
                }

                var assemblyFace = AssembliesService.LoadAssembly(_faceRecognitionName);

                if (assemblyFace == null)
                {
                    _logger.Write(LogType.ERR, $"Failed to load face recognition assembly: {_faceRecognitionName}");
                    return;
                }

                // A null API object is only logged. The event source is still created, so
                // recognition events can arrive while the API calls guarded by null checks are
                // skipped.
                _faceRecognition = Activator.CreateInstance(assemblyFace.GetTypes().First(t => t.GetInterfaces().Contains(typeof(IFaceRecognition)))) as IFaceRecognition;
                if (_faceRecognition == null)
                {
                    _logger.Write(LogType.ERR, $"Failed to create face recognition instance.");
                }

                // First throws if the assembly has no IRecognitionEvents type, and the outer catch
                // turns that into a FAIL on the root component.
                _recognitionEvents = Activator.CreateInstance(assemblyFace.GetTypes().First(t => t.GetInterfaces().Contains(typeof(IRecognitionEvents)))) as IRecognitionEvents;

                if (_recognitionEvents != null)
                {
                    // The RecognitionEventData that OnFaceRecognitionEvent returns is discarded on
                    // this path; only SearchFace uses that result.
                    _recognitionEvents.OnRecognitionEvent += async (s, e) => await OnFaceRecognitionEvent(e);
                    _recognitionEvents.OnConnectionStateEvent += async (s, e) => await RecognitionEvents_OnConnectionStateEvent(e);
                    // Awaited, so initialisation continues only after the event source has started
                    // or thrown.
                    await _recognitionEvents.Start();
                }
                else
                {
                    _logger.Write(LogType.ERR, "Failed to create recognition events instance.");
                }
            }
            catch (Exception e)
            {
                _logger.Write(LogType.ERR, "Face recognition initialisation failed.", e);

                _monitoringComponent?.Monitoring_SendError($"Face recognition initialisation failed. {e.Message}");
                _monitoringComponent?.Monitoring_SetStatus(MonitoringItemStatus.FAIL);
            }
        }

        /// <summary>
        /// Reads the five settings used during startup. They are read once and not refreshed while
        /// running.
        /// </summary>
        private void LoadConfiguration()
        {
            _vkvUserScreenPicturesFolderName = Configuration.GetValue("VkvUserScreenPicturesFolderName");
            _faceRecognitionName = Configuration.GetValue("FaceRecognition");
            _accessPointsDictionaryName = Configuration.GetValue("AccessPointsDictionaryName");
            _webSocketNotifierEnabled = Configuration.GetBoolValue("WebSocketNotifierEnabled");
            _monitorProviderHostAddress = Configuration.GetValue("MonitorProviderHostAddress");
        }

        /// <summary>
        /// Creates and starts the WebSocket notifier when enabled, and routes its errors to the
        /// notifier monitoring component.
        /// </summary>
        private void InitWebSocketNotifier()
        {
            if (!_webSocketNotifierEnabled)
            {
                return;
            }

            try
            {
                _notifier = new WebSocketNotifier();
                // The lambda reads the component field each time it fires. The component is
                // created later in InitMonitorProvider, so errors raised before that are dropped
                // by the null-conditional call, and later ones are reported.
                _notifier.Error += (s, e) => _monitoringNotifierServerComponent?.Monitoring_SendError(e.Message);
                _notifier.Start();
            }
            catch (Exception e)
            {
                _logger.Write(LogType.ERR, "Failed to initialize WebSocketNotifier", e);

                // The notifier component has not been created at this point in startup, so only
                // the log records this failure.
                _monitoringNotifierServerComponent?.Monitoring_SendError(e.Message);
                _monitoringNotifierServerComponent?.Monitoring_SetStatus(MonitoringItemStatus.FAIL);
            }
        }

        /// <summary>
        /// Both timers are one-shot (AutoReset false), and their handlers start them again when
        /// done. A slow run therefore delays the next tick instead of overlapping it.
        /// </summary>
        private void InitTimers()
        {
            // ТАЙМЕР МОНИТОРИНГА

            _monitorTimer = new Timer();
            // The async lambda adapts the Task-returning MonitorElapsed to the Elapsed event.
            // MonitorElapsed catches its own exceptions and restarts the timer.
            _monitorTimer.Elapsed += async (s, e) => await MonitorElapsed(s, e);
            _monitorTimer.AutoReset = false;
            // 5 seconds × 1000 = 5000 ms.
            _monitorTimer.Interval = _monitorTimerIntervalSec * 1000;
            _monitorTimer.Start();

            // ТАЙМЕР ПРОВЕРКИ ЛИЦЕНЗИИ

            _licenseTimer = new Timer();
            _licenseTimer.Elapsed += LicenseElapsed;
            _licenseTimer.AutoReset = false;
            // Same 5000 ms period as the monitoring timer.
            _licenseTimer.Interval = _monitorTimerIntervalSec * 1000;
            _licenseTimer.Start();
        }

        /// <summary>
        /// Builds the receiver over the loaded access points, attaches five handlers to the static
        /// NetwiegandReceiver events and starts receiving.
        /// </summary>
        private void InitEventsReceiver()
        {
            // СЛУШАТЕЛЬ СОБЫТИЙ

            _netWiegandEventsReceiver = new NetWiegandEventsReceiver(_accessPoints);

            // These are static events, so the handlers stay attached for the life of the process;
            // StopAsync stops the receiver but does not detach them.
            NetwiegandReceiver.OnCardReceived += OnCardReceived;
            NetwiegandReceiver.OnDoorSensorReceived += OnDoorSensorReceived;
            NetwiegandReceiver.OnAccessGrantedReceived += OnAccessGrantedReceived;
            NetwiegandReceiver.OnAccessGrantedGatewayReceived += OnAccessGrantedGatewayReceived;
            NetwiegandReceiver.OnWatchDogElapsed += NetwiegandWatchDogReceived;

            _netWiegandEventsReceiver.Start();
        }

        /// <summary>
        /// Builds the provider, its root component and the fixed child components, silences the
        /// provider's own log, starts the provider and pushes one full update.
        /// </summary>
        private void InitMonitorProvider()
        {
            // ПРОВАЙДЕР МОНИТОРИНГА

            var monitorSettings = new iMonProviderSettings
            {
                ServiceHostAddress = _monitorProviderHostAddress
            };

            _monitoringProvider = new MonitoringProvider(monitorSettings);

            // РУТОВЫЙ КОМПОНЕНТ МОНИТОРИНГА

            _monitoringComponent = _monitoringProvider.AddMonitoringComponent();

            // КОМПОНЕНТ МОНИТОРИНГА СОБЫТИЙ

            _monitoringRecognitionEventsComponent = new MonitoringComponent(null, _monitoringRecognitionEvents);
            // Each setup call passes false, and a single UpdateMonitoring(true) on the root
            // follows once setup is done.
            _monitoringRecognitionEventsComponent.Monitoring_SetParent(_monitoringComponent, false);
            _monitoringRecognitionEventsComponent.Monitoring_SetStatus(MonitoringItemStatus.STAND_BY, false);

            // КОМПОНЕНТ МОНИТОРИНГА API

            _monitoringRecognitionApiComponent = new MonitoringComponent(null, _monitoringRecognitionApi);
            _monitoringRecognitionApiComponent.Monitoring_SetParent(_monitoringComponent, false);
            _monitoringRecognitionApiComponent.Monitoring_SetStatus(MonitoringItemStatus.STAND_BY, false);
            
            // КОМПОНЕНТ МОНИТОРИНГА УВЕДОМИТЕЛЯ

            if (_notifier != null)
            {
                // Created only when the notifier exists; MonitorElapsed and the notifier error
                // handler skip the component otherwise.
                _monitoringNotifierServerComponent = new MonitoringComponent(null, _monitoringNotifierServer);
                _monitoringNotifierServerComponent.Monitoring_SetParent(_monitoringComponent, false);
                _monitoringNotifierServerComponent.Monitoring_SetFolder(_monitoringNotifierFolderName, false);
            }

            // Registers a writer that ignores every message and exception, so the provider's
            // internal log output is discarded through it.
            _monitoringProvider?.Logger.AddWriter((string s, Exception e) => { });
            _monitoringProvider?.Start();

            // Sends the root together with its children after all setup calls have been made.
            _monitoringComponent.UpdateMonitoring(true);

            _logger.Write(LogType.INF, "Monitoring provider initialized successfully");
        }

        /// <summary>
        /// Converts a terminal report into a terminal component status; it is skipped while the
        /// license is invalid.
        /// </summary>
        private void MonitoringEvent(DisplayMonitoringEventArgs args)
        {
            if (!_isLicenseOk)
            {
                return;
            }

            // Indexer lookup, so the report's access point name must be a loaded key.
            var accessPoint = _accessPoints[args.accessPointName];

            // Same escaped key that SendInitialAccessPointsMonitoringStatus used when it created
            // the terminal component.
            var terminalName = string.Format(_monitoringTerminalTemplate, args.accessPointName.Replace(".", "{dot}"));

            // Terminals whose assembly name lacks "Vkv" report connection only: PASS when
            // connected, NO_DATA otherwise.
            if (!accessPoint.RecognitionSettings.TerminalDll.Contains("Vkv"))
            {
                _monitoringTerminalsComponents[terminalName].Monitoring_SetStatus(args.isConnected ? MonitoringItemStatus.PASS : MonitoringItemStatus.NO_DATA);

                return;
            }

            // Vkv terminals map as follows: connected and streaming gives PASS, connected without
            // streaming gives FAIL, and disconnected gives NO_DATA whatever the streaming flag
            // says.
            var terminalStatus = args.isConnected 
                ? args.isStreaming 
                    ? MonitoringItemStatus.PASS 
                    : MonitoringItemStatus.FAIL 
                : MonitoringItemStatus.NO_DATA;

            _monitoringTerminalsComponents[terminalName].Monitoring_SetStatus(terminalStatus);

            if (terminalStatus == MonitoringItemStatus.FAIL)
            {
                // Only the FAIL case sends an error text; NO_DATA is a status change only.
                _monitoringTerminalsComponents[terminalName].Monitoring_SendError("No streaming");
            }

            // The camera message is stored as a property and pushed with UpdateMonitoring(true)
            // together with the status.
            _monitoringTerminalsComponents[terminalName].MonitoringProps["Camera status"] = args.message;
            _monitoringTerminalsComponents[terminalName].UpdateMonitoring(true);
        }

        /// <summary>
        /// Refreshes _isLicenseOk on every tick and mirrors it on the root component. A PASS here
        /// replaces any FAIL that another path set on the root, so such a FAIL lasts at most until
        /// the next valid license check.
        /// </summary>
        private void LicenseElapsed(object? sender, ElapsedEventArgs e)
        {
            try
            {
                var licenseStatus = LicenseManager.GetLicenseInfo(_licenseModuleName);

                _isLicenseOk = licenseStatus.IsOk;

                if (_monitoringComponent != null)
                {
                    _monitoringComponent.MonitoringProps[_monitoringLicenseName] = _isLicenseOk ? "OK" : "Fail";
                    _monitoringComponent?.Monitoring_SetStatus(_isLicenseOk ? MonitoringItemStatus.PASS : MonitoringItemStatus.FAIL);

                    // The error text is logged and sent only on failure; a passing check updates
                    // just the property and the status.
                    if (!licenseStatus.IsOk)
                    {
                        _logger.Write(LogType.ERR, $"License verification error. Module: {_licenseModuleName}. {licenseStatus.ErrorMessage} ");

                        _monitoringComponent?.Monitoring_SendError($"License verification error. Module: {_licenseModuleName}. {licenseStatus.ErrorMessage}");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Write(LogType.ERR, $"License checking error.", ex);

                _monitoringComponent?.Monitoring_SendError($"License checking error: {ex.Message}");
                _monitoringComponent?.Monitoring_SetStatus(MonitoringItemStatus.FAIL);
            }

            // Restarted outside the try/catch, so a failed check still schedules the next one.
            _licenseTimer?.Start();
        }

        /// <summary>
        /// Refreshes the recognition, notifier and ACS device components on each tick. While the
        /// license is invalid it only reschedules.
        /// </summary>
        private async Task MonitorElapsed(object? sender, ElapsedEventArgs e)
        {
            try
            {
                if (!_isLicenseOk)
                {
                    // Needed because the early return bypasses the Start at the end; without it,
                    // monitoring would stop for good after one unlicensed tick.
                    _monitorTimer?.Start();
                    return;
                }

                if (!string.IsNullOrEmpty(_faceRecognitionName)
                    && _monitoringComponent != null)
                {
                    _monitoringComponent.MonitoringProps[_monitoringRecognitionName] = _faceRecognitionName;
                }

                // Derived only from the last connection-state event; no probe is made against the
                // event stream itself.
                _monitoringRecognitionEventsComponent?.Monitoring_SetStatus(_isRecognitionEventsProviderConnectionLost
                    ? MonitoringItemStatus.NO_DATA
                    : MonitoringItemStatus.PASS);

                if (_faceRecognition != null)
                {
                    try
                    {
                        // Used as a liveness probe. The count is discarded, and only success or an
                        // exception decides between PASS and FAIL.
                        await _faceRecognition.GetPersonsCount();

                        _monitoringRecognitionApiComponent?.Monitoring_SetStatus(MonitoringItemStatus.PASS);
                    }
                    catch (Exception exception)
                    {
                        _monitoringRecognitionApiComponent?.Monitoring_SendError(exception.Message);
                        _monitoringRecognitionApiComponent?.Monitoring_SetStatus(MonitoringItemStatus.FAIL);
                    }
                }
                else
                {
                    _monitoringRecognitionApiComponent?.Monitoring_SetStatus(MonitoringItemStatus.NO_DATA);
                }

                if (_notifier != null && _monitoringNotifierServerComponent != null)
                {
                    _monitoringNotifierServerComponent.Monitoring_SetStatus(MonitoringItemStatus.PASS);
                    // The client count is read on each tick and stored as text. The server status
                    // is set to PASS whenever the notifier object exists.
                    _monitoringNotifierServerComponent.MonitoringProps["Clients"] = _notifier.GetConnectedClients().Count.ToString();
                }

                // Access points using "NetwiegandDevice" are left out here; their device status
                // comes from SendInitialAccessPointsMonitoringStatus and
                // NetwiegandWatchDogReceived. For every other access point the component is
                // created if missing, and its properties and STAND_BY status are rewritten on each
                // tick.
                foreach (var accessPoint in _accessPoints.Values.Where(i => i.RecognitionSettings.AcsDeviceDll != "NetwiegandDevice"))
                {
                    var deviceName = string.Format(_monitoringAcsDeviceTemplate, accessPoint.Name.Replace(".", "{dot}"));
                    // Locked because NetwiegandWatchDogReceived can add to the same dictionary
                    // from a receiver event while this timer runs.
                    lock (_monitoringAcsDeviceComponents)
                    {
                        if (!_monitoringAcsDeviceComponents.ContainsKey(deviceName))
                        {
                            // Created with a null first argument and the fixed name "AcsDevice";
                            // the following calls place it in its access point folder under the
                            // root.
                            _monitoringAcsDeviceComponents[deviceName] = new MonitoringComponent(null, _monitoringAcsDeviceName);
                            // The folder uses the unescaped name; only the dictionary key carries
                            // "{dot}".
                            _monitoringAcsDeviceComponents[deviceName].Monitoring_SetFolder($@"{_monitoringAcsDeviceFolderName}/" + accessPoint.Name, false);
                            _monitoringAcsDeviceComponents[deviceName].Monitoring_SetParent(_monitoringComponent, false);
                        }
                    }
                    // Property writes happen outside the lock; only creation is serialised.
                    _monitoringAcsDeviceComponents[deviceName].MonitoringProps["Device IP"] = accessPoint.NetWiegandIP;
                    _monitoringAcsDeviceComponents[deviceName].MonitoringProps["Device Channel"] = accessPoint.NetWiegandChannel;
                    _monitoringAcsDeviceComponents[deviceName].MonitoringProps["Device Type"] = accessPoint.RecognitionSettings.AcsDeviceDll;
                    _monitoringAcsDeviceComponents[deviceName].Monitoring_SetStatus(MonitoringItemStatus.STAND_BY);
                }
            }
            catch (Exception exception)
            {
                _logger.Write(LogType.ERR, "Monitoring checking error.", exception);

                _monitoringComponent?.Monitoring_SendError($"Monitoring checking error: {exception.Message}");
                _monitoringComponent?.Monitoring_SetStatus(MonitoringItemStatus.FAIL);
            }

            // Reschedules after every run, including one that ended in the catch.
            _monitorTimer?.Start();
        }

        /// <summary>
        /// Creates ACS device and terminal components for each access point before the timers
        /// start, and gives each its first status and properties.
        /// </summary>
        private void SendInitialAccessPointsMonitoringStatus()
        {
            foreach (var i in _accessPoints)
            {
                var accessPoint = i.Value;
                // Device components are created only for access points with a NetWiegand IP that
                // is not marked surrogate.
                if (!string.IsNullOrEmpty(accessPoint.NetWiegandIP) && !accessPoint.IsSurrogateNwIp)
                {
                    var deviceName = string.Format(_monitoringAcsDeviceTemplate, i.Key.Replace(".", "{dot}"));
                    if (!_monitoringAcsDeviceComponents.ContainsKey(deviceName))
                    {
                        _monitoringAcsDeviceComponents[deviceName] = new MonitoringComponent(null, _monitoringAcsDeviceName);
                        _monitoringAcsDeviceComponents[deviceName].Monitoring_SetFolder($@"{_monitoringAcsDeviceFolderName}/{i.Key}", false);
                        _monitoringAcsDeviceComponents[deviceName].Monitoring_SetParent(_monitoringComponent, false);
                    }
                    var status = MonitoringItemStatus.STAND_BY;
                    // NetwiegandDevice access points start at NO_DATA and other device types at
                    // STAND_BY; watchdog events later set PASS or NO_DATA.
                    if (i.Value.RecognitionSettings.AcsDeviceDll == "NetwiegandDevice")
                    {
                        status = MonitoringItemStatus.NO_DATA;
                    }
                    _monitoringAcsDeviceComponents[deviceName].Monitoring_SetStatus(status, false);
                    _monitoringAcsDeviceComponents[deviceName].MonitoringProps["Device IP"] = accessPoint.NetWiegandIP;
                    _monitoringAcsDeviceComponents[deviceName].MonitoringProps["Device Channel"] = accessPoint.NetWiegandChannel;
                    _monitoringAcsDeviceComponents[deviceName].MonitoringProps["Device Type"] = accessPoint.RecognitionSettings.AcsDeviceDll;
                }

                // Terminal components exist only for access points with a TerminalIP, and
                // MonitoringEvent indexes this dictionary directly.
                if (!string.IsNullOrEmpty(accessPoint.TerminalIP))
                {
                    var terminalName = string.Format(_monitoringTerminalTemplate, i.Key.Replace(".", "{dot}"));
                    if (!_monitoringTerminalsComponents.ContainsKey(terminalName))
                    {
                        _monitoringTerminalsComponents[terminalName] = new MonitoringComponent(null, _monitoringTerminalName);
                        _monitoringTerminalsComponents[terminalName].Monitoring_SetFolder($@"{_monitoringAcsDeviceFolderName}/{i.Key}", false);
                        _monitoringTerminalsComponents[terminalName].Monitoring_SetParent(_monitoringComponent, false);
                    }

                    // Every terminal starts at STAND_BY until its first MonitoringEvent report.
                    _monitoringTerminalsComponents[terminalName].Monitoring_SetStatus(MonitoringItemStatus.STAND_BY, false);

                    _monitoringTerminalsComponents[terminalName].MonitoringProps["Device IP"] = accessPoint.TerminalIP;
                    _monitoringTerminalsComponents[terminalName].MonitoringProps["Device Type"] = accessPoint.RecognitionSettings.TerminalDll;
                }
            }
        }

        /// <summary>
        /// Ends the card session when the static gateway timeout event fires. The three timestamps
        /// go to DateTime.MinValue, so DateTime.Now minus them is thousands of years in
        /// milliseconds, and every later "since" comparison counts as long expired.
        /// </summary>
        private void TimeOutWorker_OnAccessGrantedGatewayTimeOut(AccessPoint accessPoint)
        {
            _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, "ACS gateway feedback timeout: Access Denied gateway");

            accessPoint.LastDetectionTime = DateTime.MinValue;
            accessPoint.LastReaderEventTime = DateTime.MinValue;
            accessPoint.LastVerificationTime = DateTime.MinValue;
        }

        #region Access point loading

        /// <summary>
        /// Builds the access point dictionary from the configuration file next to the executable.
        /// Along the way it loads each distinct terminal and ACS device assembly and each greeting
        /// template. It returns an empty dictionary when the file is missing or neither format can
        /// be read.
        /// </summary>
        public Dictionary<string, AccessPoint> LoadAccessPoints(string filename)
        {
            var csv = new CsvService(_logger);

            // Resolves the file against the directory of the executing assembly, not the working
            // directory. If that directory is unknown, Path.Combine with an empty first part
            // leaves the file name as given.
            var filePath = Path.Combine(new FileInfo((System.Reflection.Assembly.GetExecutingAssembly().Location))?.Directory?.FullName ?? string.Empty, filename);

            if (!File.Exists(filePath))
            {
                _logger.Write(LogType.ERR, $"Access points configuration file not found: {filePath}");

                return new Dictionary<string, AccessPoint>();
            }

            var ap = new List<APConfig>();

            try
            {
                // The new format is tried first, and any exception falls through to the old-format
                // path.
                ap = csv.LoadNewConfig(filePath);
            }
            catch (Exception e)
            {
                _logger.Write(LogType.ERR, "Check configuration: Failed to load new config format. Trying old format...", e);

                try
                {
                    // Old-format rows are filled with defaults, written back over the same file in
                    // the new format and read again. After one successful start the file is
                    // therefore in the new format.
                    ap = csv.LoadOldConfig(filePath);

                    ap = ConfigurationService.GetDefault(ap);

                    csv.SaveNewConfig(filePath, ap);

                    _logger.Write(LogType.TRC, "Check configuration: Update to new version");

                    ap = csv.LoadNewConfig(filePath);
                }
                catch (Exception ex)
                {
                    _logger.Write(LogType.ERR, "Check configuration: Failed to load and update old config", ex);

                    // Either failure leaves the service running with no access points.
                    return new Dictionary<string, AccessPoint>();
                }
            }

            var accessPoints = new Dictionary<string, AccessPoint>();

            foreach (var item in ap)
            {
                // Each row becomes one AccessPoint. Its Name, token and external flag are assigned
                // after device loading, further below.
                var accessPoint = ConfigurationService.CreateAccessPoint(item);
                // Default size for greeting templates. It is replaced only when this row is the
                // first to load its TerminalDll, so later rows sharing that assembly build their
                // templates at 480×854.
                var screenSize = new Size(480, 854);

                // Rows without recognition settings or a recognition mode skip mode parsing,
                // device loading and templates entirely.
                if (accessPoint.RecognitionSettings != null && accessPoint.RecognitionSettings.RecognitionMode != null)
                {
                    // SET RECOGNITION MODE FROM CONFIGURATION

                    Enum.TryParse(accessPoint.RecognitionSettings.RecognitionMode, out RecognitionMode mode);
                    // If TryParse fails, mode holds the enum's zero value and is assigned anyway.
                    accessPoint.RecognitionMode = mode;

                    // КОНФИГУРАЦИЯ ТЕРМИНАЛА
                    if (!string.IsNullOrEmpty(accessPoint.RecognitionSettings.TerminalDll) &&
                        !_displays.ContainsKey(accessPoint.RecognitionSettings.TerminalDll))
                    {
                        // ЗАГРУЖАЕМ СБОРКУ ТЕРМИНАЛА

                        var assembly = AssembliesService.LoadAssembly(accessPoint.RecognitionSettings.TerminalDll);

                        if (assembly != null)
                        {
                            // СОЗДАНИЕ ИНСТАНСА ТЕРМИНАЛА

                            var display = Activator.CreateInstance(assembly.GetTypes().First(t => t.GetInterfaces().Contains(typeof(IDisplay)))) as IDisplay;

                            // The screen size is read from the new instance, which is then cached
                            // for every later row using this assembly.
                            if (display != null)
                            {
                                screenSize = display.GetScreenSize();

                                _displays.Add(accessPoint.RecognitionSettings.TerminalDll, display);
                            }
                        }
                    }

                    // ACS devices are cached per assembly name in the same way. A failed load
                    // leaves no entry, and later sends throw into their catch blocks.
                    if (!string.IsNullOrEmpty(accessPoint.RecognitionSettings.AcsDeviceDll) &&
                        !_acsDevices.ContainsKey(accessPoint.RecognitionSettings.AcsDeviceDll))
                    {
                        var assembly = AssembliesService.LoadAssembly(accessPoint.RecognitionSettings.AcsDeviceDll);

                        if (assembly != null)
                        {
                            var acsDevice = Activator.CreateInstance(assembly.GetTypes().First(t => t.GetInterfaces().Contains(typeof(IAcsDevice)))) as IAcsDevice;

                            if (acsDevice != null)
                            {
                                _acsDevices.Add(accessPoint.RecognitionSettings.AcsDeviceDll, acsDevice);
                            }
                        }
                    }

                    // ЗАГРУЗКА ШАБЛОНА ДЛЯ ДИСПЛЕЯ ТИПА VKV

                    if (!string.IsNullOrEmpty(accessPoint.RecognitionSettings.VkvGreetingTemplateDataFileName) &&
                        !_screenTemplates.ContainsKey(item.AccessPointName))
                    {
                        // The template data file is resolved next to the executable. A missing or
                        // unreadable file throws out of LoadAccessPoints, and StartAsync skips the
                        // rest of startup.
                        string fullName = Path.Combine(new FileInfo((System.Reflection.Assembly.GetExecutingAssembly().Location)).Directory?.FullName ?? string.Empty, accessPoint.RecognitionSettings.VkvGreetingTemplateDataFileName);

                        using (StreamReader sr = new StreamReader(fullName))
                        {
                            // The JSON is read in full and deserialised with Newtonsoft.Json. A
                            // null result adds no template, and the access point then uses the
                            // plain Welcome path.
                            SerializationContainerCollection? skiaTemplate = JsonConvert.DeserializeObject<SerializationContainerCollection>(sr.ReadToEnd());

                            if (skiaTemplate != null)
                            {
                                // Built from the deserialised containers over a base bitmap from
                                // Constants.EmptyTemplate, sized from screenSize.
                                TallerioTemplate template = new TallerioTemplate(skiaTemplate.Containers, DisplayTemplateService.GetBitmap(Constants.EmptyTemplate, null), screenSize.Width, screenSize.Height);
                                _screenTemplates.Add(item.AccessPointName, template);
                            }
                        }
                    }
                }

                accessPoint.Name = item.AccessPointName;
                accessPoint.TerminalToken = item.TerminalToken;
                // A non-empty token marks an external terminal. OnFaceRecognitionEvent then
                // ignores camera-stream events for it and accepts only the events that SearchFace
                // flags as coming from the terminal.
                accessPoint.IsExternalTerminal = !string.IsNullOrEmpty(item.TerminalToken);

                // Text used only in the two log lines below; PortsEnable decides which text
                // appears.
                var improvedBandwidth = "N/A (NetWiegand reqired)";

                if (accessPoint.PortsEnable)
                {
                    improvedBandwidth = "Supported";
                }

                _logger.Write(LogType.TRC, $"Load access point: {item.AccessPointName}, Improved Bandwidth: {improvedBandwidth}, Recognition mode: {item.RecognitionMode}");

                // Validation sees only the rows added so far, because this row is added
                // afterwards.
                ConfigurationService.ValidateAccessPoint(item, accessPoints);

                // Dictionary.Add throws on a duplicate name, which aborts loading and the rest of
                // startup.
                accessPoints.Add(item.AccessPointName, accessPoint);

                _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, item.AccessPointName, $"Access point loaded. Improved Bandwidth: {improvedBandwidth}, Recognition mode: {item.RecognitionMode}");
            }

            return accessPoints;
        }

        #endregion

        #region Events processing methods

        /// <summary>
        /// Обработчик событий распознавания лиц
        /// </summary>
        public async Task<RecognitionEventData> OnFaceRecognitionEvent(RecognitionEventData recognitionEvent)
        {
            // Entry point for all face events, both from the plugin stream and from SearchFace. It
            // returns null when the event is dropped, and otherwise whatever the mode handler
            // returns; SearchFace uses that to decide its reply.
            RecognitionEventData result = null;

            if (!_isLicenseOk)
            {
                _logger.Write(LogType.WRN, "Face recognition event skipped due to invalid licence");

                return result;
            }

            // The camera name is the access point key, so an event without one cannot be routed.
            if (string.IsNullOrEmpty(recognitionEvent.CameraName))
            {
                _logger.Write(LogType.ERR, "Skip event. Camera name not specified!");

                return result;
            }

            if (_accessPoints.ContainsKey(recognitionEvent.CameraName))
            {
                var accessPoint = _accessPoints[recognitionEvent.CameraName];

                // External-terminal access points accept only events that SearchFace marked as
                // coming from the terminal; stream events for them return null.
                if (accessPoint.IsExternalTerminal && !recognitionEvent.EventFromTerminal)
                {
                    return result;
                }

                // Card-and-face mode uses the handler that stores the face and waits for a card,
                // while face-and-card and gateway modes verify a face against a card already read;
                // OnCardReceived pairs the same modes with the matching card handlers. Any mode
                // not listed falls through and returns null.
                switch (accessPoint.RecognitionMode)
                {
                    case RecognitionMode.Identification:
                        {
                            return await OnIdentificationFaceEvent(recognitionEvent, accessPoint);
                        }
                    case RecognitionMode.VerificationCardAndFace:
                        {
                            return OnVerificationFaceFirstEvent(recognitionEvent, accessPoint);
                        }
                    case RecognitionMode.VerificationFaceAndCard:
                    case RecognitionMode.VerificationGateway:
                        {
                            return await OnVerificationFaceSecondEvent(recognitionEvent, accessPoint);
                        }
                    case RecognitionMode.Hybrid:
                        {
                            return await OnHybridFaceEvent(recognitionEvent, accessPoint);
                        }
                }
            }
            else
            {
                _logger.Write(LogType.TRC, $"Event was skipped. Access point '{recognitionEvent.CameraName}' not found in configuration dictionary");
            }

            return result;
        }

        /// <summary>
        /// Обработчик событий, связанных с идентификацией лица
        /// </summary>
        public async Task<RecognitionEventData?> OnIdentificationFaceEvent(RecognitionEventData recognitionEvent, AccessPoint accessPoint)
        {
            // Identification mode, where one face event is enough. StartSession decides whether a
            // new pass may start. On success the card number is found, encoded and sent along with
            // the greeting; when the score is too low, a screen can be shown and a fallback card
            // code sent.
            RecognitionEventData? result = null;

            try
            {
                // The score is a fraction turned into a whole percentage by truncation, e.g. 0.876
                // × 100 = 87.6 → 87, and then compared with the integer Similarity threshold.
                var similarity = (int)(recognitionEvent.Score * 100);
                _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, $"Recognition event received ({recognitionEvent.EventId})");

                // On success StartSession also stamps LastDetectionTime, which blocks further
                // events for this access point for at least DisplayIntervalMs.
                if (StartSession(accessPoint, recognitionEvent.PersonId, similarity))
                {
                    // The result is set as soon as the session starts, so even a later
                    // card-not-found return reports the event as handled.
                    result = recognitionEvent;

                    _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, $"Process Event (NAME: {recognitionEvent.PersonName}, SIMILARITY: {similarity}, PERSON ID: {recognitionEvent.PersonId})");

                    var cardNumber = await GetCardNumber(recognitionEvent, accessPoint);

                    _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, "Check score: OK");

                    var faceRecognitionId = recognitionEvent.PersonId;

                    // -1 is the "not found" value from GetCardNumber. With Wiegand output enabled
                    // there is nothing to send, so the pass ends here.
                    if (accessPoint.RecognitionSettings.UseWiegand && cardNumber == -1)
                    {
                        _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Warn, accessPoint.Name, $"Card not found in replicator db! PersonId: {recognitionEvent.PersonId}");

                        if (accessPoint.RecognitionSettings.DisplayCardNotFound && !string.IsNullOrEmpty(accessPoint.TerminalIP))
                        {
                            DisplayService.Display(DisplayImageType.CardNotFound, _displays[accessPoint.RecognitionSettings.TerminalDll], accessPoint, _vkvUserScreenPicturesFolderName, _accessPointsLocks[accessPoint.Name], accessPoint.RecognitionSettings.DisplayIntervalMs);
                        }
                        return result;
                    }

                    var cardCode = string.Empty;

                    // Without Wiegand output cardCode stays empty; ExecuteDeviceCommands then
                    // skips sending a code but still runs its display and relay steps.
                    if (accessPoint.RecognitionSettings.UseWiegand && cardNumber != -1)
                    {
                        cardCode = CardFormatter.Encode(cardNumber, accessPoint.RecognitionSettings.CardCodeMask, accessPoint.RecognitionSettings.Facility, accessPoint.RecognitionSettings.Parity, accessPoint.RecognitionSettings.VariableLengthCardCode, accessPoint.RecognitionSettings.ReverseCardCodeBytes);
                    }

                    PersonInfo? person = null;

                    // An empty PersonName means the event carries no details, so the person is
                    // fetched from the API; otherwise the name string is parsed.
                    if (string.IsNullOrEmpty(recognitionEvent.PersonName))
                    {
                        try
                        {
                            if (_faceRecognition != null)
                            {
                                person = await _faceRecognition.GetPerson(recognitionEvent.PersonId);
                            }
                        }
                        catch (Exception exception)
                        {
                            _monitoringRecognitionApiComponent?.Monitoring_SendError(exception.Message);
                            _monitoringRecognitionApiComponent?.Monitoring_SetStatus(MonitoringItemStatus.FAIL);

                            // Rethrown after marking the API component FAIL. The outer catch logs
                            // it and flags the device component, and no device commands are sent.
                            throw;
                        }
                    }
                    else
                    {
                        person = Common.Functions.ParsePersonInfo(recognitionEvent.PersonName);
                    }

                    // Here the preset is applied before the device commands; the verification
                    // paths apply it after them.
                    ConfigurationService.GrantingAccessPreSet(accessPoint);

                    await ExecuteDeviceCommands(faceRecognitionId, cardCode, accessPoint, person);
                }
                else
                {
                    // StartSession returns false both for a low score and for an active session
                    // window, and the score tells which case applies. A held access point with a
                    // passing score is logged as an unfinished session.
                    if (similarity < accessPoint.RecognitionSettings.Similarity)
                    {
                        _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, "Check score: threshold NOT passed");

                        if (accessPoint.RecognitionSettings.DisplayFaceNotRecognized && !string.IsNullOrEmpty(accessPoint.TerminalIP))
                        {
                            DisplayService.Display(DisplayImageType.IdentificationFaceNotRecognized, _displays[accessPoint.RecognitionSettings.TerminalDll], accessPoint, _vkvUserScreenPicturesFolderName, _accessPointsLocks[accessPoint.Name], accessPoint.RecognitionSettings.DisplayIntervalMs);
                        }

                        // A configured FailedRecognitionCardNumber is encoded with the access
                        // point's card settings and sent on every failed recognition. A
                        // non-numeric value makes Convert.ToInt64 throw into the catch below.
                        if (!string.IsNullOrEmpty(accessPoint.RecognitionSettings.FailedRecognitionCardNumber))
                        {
                            // Отправка кода карты

                            try
                            {
                                // Indexer lookup, so a missing AcsDeviceDll entry throws and is
                                // reported like a send failure.
                                var acsDevice = _acsDevices[accessPoint.RecognitionSettings.AcsDeviceDll];
                                if (acsDevice != null)
                                {
                                    await acsDevice.SendCardCode(accessPoint.WiegandOutIP, accessPoint.WiegandOutNum, CardFormatter.Encode(Convert.ToInt64(accessPoint.RecognitionSettings.FailedRecognitionCardNumber), accessPoint.RecognitionSettings.CardCodeMask, accessPoint.RecognitionSettings.Facility, accessPoint.RecognitionSettings.Parity, accessPoint.RecognitionSettings.VariableLengthCardCode, accessPoint.RecognitionSettings.ReverseCardCodeBytes), accessPoint.Name);
                                }
                            }
                            catch (Exception ex)
                            {
                                _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Error, accessPoint.Name, ex.Message);

                                SendAccessPointError(_monitoringAcsDeviceComponents, accessPoint.Name, ex.Message);
                            }
                        }
                    }
                    else
                    {
                        _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, "Skip event, previous session not finished yet");
                    }
                }
            }
            catch (Exception ex)
            {
                var message = $"Failed to process identification face event. Camera name: {recognitionEvent.CameraName}. Person id: {recognitionEvent.PersonId}. {ex.Message}";
                _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Error, accessPoint.Name, message);

                SendAccessPointError(_monitoringAcsDeviceComponents, accessPoint.Name, message);
            }

            return result;
        }

        /// <summary>
        /// Получение номера карты
        /// </summary>
        public async Task<long> GetCardNumber(RecognitionEventData messageArg, AccessPoint accessPoint)
        {
            // Returns the card number for a recognised person, or -1. With IntegrationByCardNumber
            // the number is parsed from PersonName. Otherwise the local database maps PersonId to
            // a card string, and a missing or empty entry, non-numeric text or a database error
            // gives -1.
            using var db = new DatabaseService();
            {
                var cardNumber = -1L;

                if (accessPoint.RecognitionSettings.IntegrationByCardNumber)
                {
                    return CardService.ParseCardNumber(messageArg.PersonName);
                }

                try
                {
                    var card = await db.SelectCard(messageArg.PersonId);

                    if (!string.IsNullOrEmpty(card))
                    {
                        // long.Parse throws on non-numeric text; the catch turns that into -1 and
                        // a FAIL on the root component.
                        cardNumber = long.Parse(card);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Write(LogType.ERR, "Failed to get cardnumber from local db: " + ex.Message, ex);

                    _monitoringComponent?.Monitoring_SendError("Failed to get cardnumber from local db: " + ex.Message);
                    _monitoringComponent?.Monitoring_SetStatus(MonitoringItemStatus.FAIL);
                }

                return cardNumber;
            }
        }

        private async Task PassCard(AccessPoint accessPoint)
        {
            ConfigurationService.GrantingAccessPreSet(accessPoint);

            // With DisplayAcsAccessResult and ports, the greeting waits for the controller's
            // access-granted signal or its timeout, and DisplayWelcomeActions is called from
            // OnAccessGrantedReceived. Otherwise the greeting is shown at once.
            if (accessPoint.RecognitionSettings.DisplayAcsAccessResult && accessPoint.PortsEnable)
            {
                StartAccessGrantedTimer(accessPoint);
            }
            else
            {
                await DisplayWelcomeActions(accessPoint);
            }
        }

        /// <summary>
        /// Вывод на экран фото пользователя по успешному проходу по карте
        /// </summary>
        private async Task DisplayWelcomeActions(AccessPoint accessPoint)
        {
            // Draws the greeting after a pass has been granted, with AccessGrantedType choosing
            // the branch. The Card branch uses the card stored in LastIdentificatorEvent. The
            // Person branch uses LastFRid and LastPerson, which ExecuteDeviceCommands stored.
            if (accessPoint.AccessGrantedType == AccessGrantedType.Card)
            {
                // Card passes show a greeting only when DisplayAccessByCard is on; otherwise
                // nothing is drawn.
                if (accessPoint.RecognitionSettings.DisplayAccessByCard)
                {
                    try
                    {
                        // Without a template for this access point, the else branch draws the
                        // default Welcome screen.
                        if (_screenTemplates != null && _screenTemplates.ContainsKey(accessPoint.Name))
                        {
                            SKBitmap? welcomeBitmap = null;

                            TallerioTemplate template = _screenTemplates[accessPoint.Name];

                            // A photo is fetched only for templates with dynamic content and only
                            // when RequestPhotoWhenCardPresented is set; otherwise the template's
                            // static content is shown.
                            if (template.HasDynamicContent() && accessPoint.RecognitionSettings.RequestPhotoWhenCardPresented)
                            {
                                SKImage? personPhoto = null;
                                PersonInfo? person = null;

                                using (var db = new DatabaseService())
                                {
                                    // LastIdentificatorEvent holds the card that ProcessingBypass
                                    // stored before calling PassCard.
                                    var facialRecognitionId = await db.SelectFaceRecognitionIdByCardNum(accessPoint.LastIdentificatorEvent.CardNumber);
                                    // Without ACS feedback, an unknown card ends with the
                                    // card-not-found screen. With DisplayAcsAccessResult the
                                    // controller has already granted access, so the template is
                                    // filled with no photo and no person.
                                    if (string.IsNullOrEmpty(facialRecognitionId) && !accessPoint.RecognitionSettings.DisplayAcsAccessResult)
                                    {
                                        _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, "Not found FrID in the GarvaNex.db. Card not found");

                                        DisplayService.Display(DisplayImageType.CardNotFound, _displays[accessPoint.RecognitionSettings.TerminalDll], accessPoint, _vkvUserScreenPicturesFolderName,
                                            _accessPointsLocks[accessPoint.Name], accessPoint.RecognitionSettings.DisplayIntervalMs);
                                        
                                        return;
                                    }

                                    try
                                    {
                                        if (facialRecognitionId != null && _faceRecognition != null)
                                        {
                                            personPhoto = await _faceRecognition.GetPersonPhoto(facialRecognitionId);
                                            person = await _faceRecognition.GetPerson(facialRecognitionId);
                                        }
                                    }
                                    catch (Exception exception)
                                    {
                                        _monitoringRecognitionApiComponent?.Monitoring_SendError(exception.Message);
                                        _monitoringRecognitionApiComponent?.Monitoring_SetStatus(MonitoringItemStatus.FAIL);

                                        // Rethrown to the catch below, which falls back to the
                                        // static welcome.
                                        throw;
                                    }

                                    welcomeBitmap = template.PlaceOnTemplate(personPhoto, person);
                                }
                            }
                            else
                            {
                                welcomeBitmap = template.GetStaticContent();
                            }

                            // The rendered bitmap is passed to Display; a null photo or person
                            // from an unknown card is left to PlaceOnTemplate.
                            DisplayService.Display(DisplayImageType.Welcome, _displays[accessPoint.RecognitionSettings.TerminalDll],
                                accessPoint, _vkvUserScreenPicturesFolderName, _accessPointsLocks[accessPoint.Name],
                                accessPoint.RecognitionSettings.DisplayIntervalMs, welcomeBitmap);
                        }
                        else
                        {
                            DisplayService.Display(DisplayImageType.Welcome, _displays[accessPoint.RecognitionSettings.TerminalDll], accessPoint, _vkvUserScreenPicturesFolderName, _accessPointsLocks[accessPoint.Name], accessPoint.RecognitionSettings.DisplayIntervalMs);
                        }
                    }
                    catch (Exception ex)
                    {
                        // All three branches draw the same default Welcome screen and differ only
                        // in what is logged first.
                        if (!accessPoint.RecognitionSettings.DisplayAcsAccessResult)
                        {
                            _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, $"Failed to show dynamic welcome message: {ex.Message}");
                            _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, "Show static welcome message...");

                            DisplayService.Display(DisplayImageType.Welcome, _displays[accessPoint.RecognitionSettings.TerminalDll], accessPoint, _vkvUserScreenPicturesFolderName, _accessPointsLocks[accessPoint.Name], accessPoint.RecognitionSettings.DisplayIntervalMs);
                        }
                        else if (_isRecognitionEventsProviderConnectionLost)
                        {
                            DisplayService.Display(DisplayImageType.Welcome, _displays[accessPoint.RecognitionSettings.TerminalDll], accessPoint, _vkvUserScreenPicturesFolderName, _accessPointsLocks[accessPoint.Name], accessPoint.RecognitionSettings.DisplayIntervalMs);
                        }
                        else
                        {
                            _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, "Show static welcome message...");

                            DisplayService.Display(DisplayImageType.Welcome, _displays[accessPoint.RecognitionSettings.TerminalDll], accessPoint, _vkvUserScreenPicturesFolderName, _accessPointsLocks[accessPoint.Name], accessPoint.RecognitionSettings.DisplayIntervalMs);
                        }
                    }
                }
            }
            else if (accessPoint.AccessGrantedType == AccessGrantedType.Person)
            {
                // The Person branch follows a face pass that waited for controller feedback, and
                // the photo is looked up by the LastFRid that ExecuteDeviceCommands saved.
                SKImage? personPhoto = null;

                if (_screenTemplates != null && _screenTemplates.ContainsKey(accessPoint.Name))
                {
                    TallerioTemplate template = _screenTemplates[accessPoint.Name];
                    SKBitmap greetingBmp;

                    if (template.HasDynamicContent())
                    {
                        try
                        {
                            if (_faceRecognition != null)
                            {
                                personPhoto = await _faceRecognition.GetPersonPhoto(accessPoint.LastFRid);
                            }
                        }
                        catch (Exception exception)
                        {
                            _monitoringRecognitionApiComponent?.Monitoring_SendError(exception.Message);
                            _monitoringRecognitionApiComponent?.Monitoring_SetStatus(MonitoringItemStatus.FAIL);

                            // This branch has no outer catch, so a failed photo fetch propagates
                            // to the caller and no greeting is drawn.
                            throw;
                        }

                        // LastPerson may be null when the event carried no person, and
                        // PlaceOnTemplate receives it as is.
                        greetingBmp = template.PlaceOnTemplate(personPhoto, accessPoint.LastPerson);
                    }
                    else
                    {
                        greetingBmp = template.GetStaticContent();
                    }

                    // Only the drawing is guarded here, and a failure is reported to the terminal
                    // component, not the device component.
                    try
                    {
                        DisplayService.Display(DisplayImageType.Welcome, _displays[accessPoint.RecognitionSettings.TerminalDll], accessPoint, _vkvUserScreenPicturesFolderName, _accessPointsLocks[accessPoint.Name], accessPoint.RecognitionSettings.DisplayIntervalMs, greetingBmp);
                    }
                    catch (Exception exception)
                    {
                        var message = $"Failed to show welcome message: {exception.Message}";

                        _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Warn, accessPoint.Name, message);

                        SendAccessPointError(_monitoringTerminalsComponents, accessPoint.Name, message);
                    }
                }
                else
                {
                    DisplayService.Display(DisplayImageType.Welcome, _displays[accessPoint.RecognitionSettings.TerminalDll], accessPoint, _vkvUserScreenPicturesFolderName, _accessPointsLocks[accessPoint.Name], accessPoint.RecognitionSettings.DisplayIntervalMs);
                }
            }
        }

        /// <summary>
        /// Handles the static access-granted timeout event. It clears IsWaitingAccessGranted so
        /// that OnAccessGrantedReceived ignores a late signal, reports AccessDenied to the notifier
        /// if a code was sent, and shows the denied screen.
        /// </summary>
        private void OnAccessGrantedTimeout(AccessPoint accessPoint)
        {
            try
            {
                _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, $"ACS feedback timeout: Access Denied ({accessPoint.RecognitionSettings.AccessGrantedTimeoutMs} ms)");

                accessPoint.IsWaitingAccessGranted = false;

                // ExecuteDeviceCommands and ProcessingBypass set LastSentCardCode; null means no
                // code has been sent at this access point yet.
                if (accessPoint.LastSentCardCode != null)
                {
                    SendNotifierEvent(accessPoint.Name, accessPoint.LastSentCardCode, "AccessDenied");
                }

                DisplayService.Display(DisplayImageType.AccessDenied, _displays[accessPoint.RecognitionSettings.TerminalDll], accessPoint, _vkvUserScreenPicturesFolderName, _accessPointsLocks[accessPoint.Name], accessPoint.RecognitionSettings.DisplayIntervalMs);
            }
            catch (Exception exception)
            {
                _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Error, accessPoint.Name, exception.Message);

                SendAccessPointError(_monitoringTerminalsComponents, accessPoint.Name, exception.Message);
            }
        }

        /// <summary>
        /// Запуск потока ожидания получения результата ACS
        /// </summary>
        private void StartAccessGrantedTimer(AccessPoint accessPoint)
        {
            // Arms the wait for controller feedback. It records the start time and the waiting
            // flag that OnAccessGrantedReceived reads, then runs a TimeOutWorker on its own
            // thread.
            _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, "Waiting access result");

            // Without ports nothing is armed. Both callers check PortsEnable themselves before
            // choosing this path.
            if (accessPoint.PortsEnable)
            {
                accessPoint.CheckAccessGrantedStartTime = DateTime.Now;
                accessPoint.IsWaitingAccessGranted = true;

                // The worker runs for AccessGrantedTimeoutMs + 100 ms, e.g. 3000 → 3100 ms, while
                // OnAccessGrantedReceived accepts a signal only below 3000 ms. The last argument
                // is false here and true in the gateway variant.
                accessPoint.AccessGrantedTimeOutWorker = new TimeOutWorker(accessPoint, DateTime.Now, accessPoint.RecognitionSettings.AccessGrantedTimeoutMs + 100, false);
                // A background thread, so it does not keep the process alive at shutdown; its name
                // carries the access point name.
                Thread thread = new Thread(accessPoint.AccessGrantedTimeOutWorker.Start);
                thread.Name = $"AccessGrantedTimer_{accessPoint.Name}";
                thread.IsBackground = true;
                thread.Start();
            }
        }

        /// <summary>
        /// Запуск таймера ожидания получения результата ACS для турникета
        /// </summary>
        private static void StartAccessGrantedGatewayTimer(AccessPoint accessPoint)
        {
            // Gateway variant: it stamps both gateway start times and starts a worker with the
            // same timeout plus 100 ms. It does not check PortsEnable.
            accessPoint.CheckAccessGrantedGatewayStartTime = DateTime.Now;
            accessPoint.CheckAccessDeniedGatewayStartTime = DateTime.Now;

            accessPoint.AccessGrantedGatewayTimeOutWorker = new TimeOutWorker(accessPoint, DateTime.Now, accessPoint.RecognitionSettings.AccessGrantedTimeoutMs + 100, true);
            Thread thread = new Thread(accessPoint.AccessGrantedGatewayTimeOutWorker.Start);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Обработчик событий подключения к серверу распознавания
        /// </summary>
        private async Task RecognitionEvents_OnConnectionStateEvent(ConnectionStateEventData connectionState)
        {
            // Mirrors the event stream connection in its component and in
            // _isRecognitionEventsProviderConnectionLost. Events are ignored while the license is
            // invalid, so the flag keeps its last value during that time.
            if (!_isLicenseOk)
            {
                return;
            }

            _monitoringRecognitionEventsComponent?.Monitoring_SetStatus(connectionState.IsConnect
                ? MonitoringItemStatus.PASS
                : MonitoringItemStatus.NO_DATA);

            _isRecognitionEventsProviderConnectionLost = !connectionState.IsConnect;

            await Task.CompletedTask;
        }

        /// <summary>
        /// Обработчик событий HYBRID RECOGNITION MODE (лицо)
        /// </summary>
        private async Task<RecognitionEventData> OnHybridFaceEvent(RecognitionEventData recognitionEvent, AccessPoint accessPoint)
        {
            // Hybrid mode decides per face event. If no card arrived within VerificationTimeoutMs,
            // the face is handled as identification; otherwise it is verified against the stored
            // card. E.g. with 5000 ms, a face 2000 ms after a card is verified and one 6000 ms
            // after is identified, and a LastReaderEventTime of MinValue always means
            // identification.
            try
            {
                // ЕСЛИ НЕ ПРИШЛО СОБЫТИЕ КАРТЫ, ТО ИДЕНТИФИКАЦИЯ

                if ((DateTime.Now - accessPoint.LastReaderEventTime).TotalMilliseconds >= accessPoint.RecognitionSettings.VerificationTimeoutMs)
                {
                    await ProcessingIdentificationHybridMode(recognitionEvent);
                }
                else
                {
                    await ProcessingVerificationHybridModeFREvent(recognitionEvent);
                }
            }
            catch (Exception ex)
            {
                _logger.LogAccessPoint(NLog.LogLevel.Error, recognitionEvent.CameraName, ex.Message, ex);
            }

            // Returns the event itself whatever happened, so SearchFace treats every hybrid event
            // as handled.
            return recognitionEvent;
        }

        /// <summary>
        /// Обработчик событий датчика открытия двери
        /// </summary>
        private async Task OnDoorSensorReceived(SensorEventArgs messageArg)
        {
            // Door sensor events act only at access points with ports enabled. Ordinary modes
            // apply exactly one of manual bypass, finish-session or hold, checked in that order.
            // Gateways use the sensor as their "Start verification" trigger.
            if (!_isLicenseOk)
            {
                _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Warn, messageArg.AccessPointName, "Door sensor event skipped due to invalid licence");

                return;
            }

            if (_accessPoints.ContainsKey(messageArg.AccessPointName))
            {
                var accessPoint = _accessPoints[messageArg.AccessPointName];
                if (accessPoint.PortsEnable)
                {
                    try
                    {
                        if (accessPoint.RecognitionMode != RecognitionMode.VerificationGateway)
                        {
                            if (accessPoint.RecognitionSettings.ManualBypass && accessPoint.RecognitionMode == RecognitionMode.VerificationFaceAndCard)
                            {
                                // The sensor state becomes the bypass switch. While it is active,
                                // OnCardReceived sends cards as Manual bypass and
                                // OnVerificationFaceSecondEvent refuses to verify.
                                accessPoint.ManualBypassActivated = messageArg.SensorActivated;
                            }
                            else if (accessPoint.RecognitionSettings.FinishSessionByDoorContact && messageArg.SensorActivated)
                            {
                                // Only a door opening within DisplayIntervalMs +
                                // VerificationTimeoutMs of SessionStartTime ends the session, e.g.
                                // 3000 + 5000 = 8000 ms; later openings are ignored.
                                var sinceSessionStart = DateTime.Now - accessPoint.SessionStartTime;
                                if (sinceSessionStart.TotalMilliseconds < (accessPoint.RecognitionSettings.DisplayIntervalMs +
                                                           accessPoint.RecognitionSettings.VerificationTimeoutMs))
                                {
                                    _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name,
                                        $"Door Sensor activated ({Math.Round(sinceSessionStart.TotalMilliseconds)} ms)");

                                    if (accessPoint.LastSentCardCode != null)
                                    {
                                        SendNotifierEvent(accessPoint.Name, accessPoint.LastSentCardCode, "EntryMade");
                                    }

                                    // Setting all three to MinValue closes every window at once,
                                    // so the next face or card event starts fresh without waiting
                                    // out the display interval.
                                    accessPoint.LastDetectionTime = DateTime.MinValue;
                                    accessPoint.LastReaderEventTime = DateTime.MinValue;
                                    accessPoint.LastVerificationTime = DateTime.MinValue;

                                    // The display is cleared through the access point's lock
                                    // object, like every other screen change.
                                    DisplayService.Clear(_displays[accessPoint.RecognitionSettings.TerminalDll], accessPoint, _accessPointsLocks[accessPoint.Name]);
                                }
                            }
                            else if (accessPoint.RecognitionSettings.HoldByDoorContact)
                            {
                                // While the access point is held, StartSession refuses new
                                // sessions even for a passing score. LastHold records when the
                                // state last changed.
                                accessPoint.IsHolded = messageArg.SensorActivated;
                                accessPoint.LastHold = DateTime.Now;

                                _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, $"HOLD = {accessPoint.IsHolded}");

                                if (!messageArg.SensorActivated)
                                {
                                    // On release, each timestamp that is set is backdated by
                                    // DisplayIntervalMs, e.g. 3000 ms. The display interval then
                                    // counts as already elapsed, and StartSession can accept the
                                    // next face at once unless the repeat-pass pause applies.
                                    // MinValue stamps are left alone so that no session is
                                    // invented.
                                    var time = DateTime.Now.AddMilliseconds(-accessPoint.RecognitionSettings.DisplayIntervalMs);

                                    if (accessPoint.LastDetectionTime != DateTime.MinValue)
                                    {
                                        accessPoint.LastDetectionTime = time;
                                    }

                                    if (accessPoint.LastReaderEventTime != DateTime.MinValue)
                                    {
                                        accessPoint.LastReaderEventTime = time;
                                    }

                                    if (accessPoint.LastVerificationTime != DateTime.MinValue)
                                    {
                                        accessPoint.LastVerificationTime = time;
                                    }

                                    DisplayService.Clear(_displays[accessPoint.RecognitionSettings.TerminalDll], accessPoint, _accessPointsLocks[accessPoint.Name]);
                                }
                            }
                        }
                        else if (accessPoint.RecognitionMode == RecognitionMode.VerificationGateway)
                        {
                            if (messageArg.SensorActivated)
                            {
                                // Activation counts only within GatewayVerificationTimeoutMs of
                                // the card read, and the flag lets only the first activation per
                                // card open the face window.
                                if ((DateTime.Now - accessPoint.LastReaderEventTime).TotalMilliseconds < accessPoint.RecognitionSettings.GatewayVerificationTimeoutMs)
                                {
                                    if (!accessPoint.IsVerificationAvailableForGate)
                                    {
                                        _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, "'Start verification' received: trigger activated");
                                        _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, "Waiting face");

                                        // The prompt lasts VerificationTimeoutMs, the same span in
                                        // which OnVerificationFaceSecondEvent accepts a gate face.
                                        DisplayService.Display(DisplayImageType.LookAtTheCamera, _displays[accessPoint.RecognitionSettings.TerminalDll], accessPoint, _vkvUserScreenPicturesFolderName, _accessPointsLocks[accessPoint.Name], accessPoint.RecognitionSettings.VerificationTimeoutMs);

                                        // OnVerificationFaceSecondEvent accepts faces for
                                        // VerificationTimeoutMs after this time, as long as the
                                        // flag is set.
                                        accessPoint.LastDetectionTimeForGate = DateTime.Now;
                                        accessPoint.IsVerificationAvailableForGate = true;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        var error = $"Door sensor processing error: {exception.Message}";

                        _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Error, accessPoint.Name, error);

                        SendAccessPointError(_monitoringAcsDeviceComponents, accessPoint.Name, error);
                    }
                }
            }
            else
            {
                _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, messageArg.AccessPointName, "Door sensor event skipped because not included in access point list.");
            }
            // Completes the async signature; the body itself has no awaits.
            await Task.CompletedTask;
        }

        /// <summary>
        /// Обработчик событий подтверждения прохода
        /// </summary>
        private async Task OnAccessGrantedReceived(SensorEventArgs messageArg)
        {
            // Handles controller feedback for an armed wait. The signal is accepted only when
            // ports are enabled and StartAccessGrantedTimer has set IsWaitingAccessGranted.
            if (!_isLicenseOk)
            {
                _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Warn, messageArg.AccessPointName, "Access granted event skipped due to invalid licence");

                return;
            }

            if (_accessPoints.ContainsKey(messageArg.AccessPointName))
            {
                var accessPoint = _accessPoints[messageArg.AccessPointName];
                if (accessPoint.PortsEnable && accessPoint.IsWaitingAccessGranted)
                {
                    try
                    {
                        // Cleared before anything else, so a duplicate or late signal is ignored,
                        // and the worker is then told to stop.
                        accessPoint.IsWaitingAccessGranted = false;

                        accessPoint.AccessGrantedTimeOutWorker?.Stop();

                        var timeSpan = DateTime.Now - accessPoint.CheckAccessGrantedStartTime;
                        // A signal at or after AccessGrantedTimeoutMs is only logged once the
                        // worker has been told to stop; no greeting is drawn from here.
                        if (timeSpan.TotalMilliseconds < accessPoint.RecognitionSettings.AccessGrantedTimeoutMs)
                        {
                            _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, $"Access Granted ({Math.Round(timeSpan.TotalMilliseconds)} ms)");

                            // Stored so that StartSession can lengthen the pause when the same
                            // person tries to pass again.
                            accessPoint.LastGrantedPersonId = await ConfigurationService.GetLastPersonId(accessPoint);

                            if (accessPoint.LastSentCardCode != null)
                            {
                                SendNotifierEvent(accessPoint.Name, accessPoint.LastSentCardCode, "AccessGranted");
                            }

                            // The greeting is drawn only after the controller confirms, using the
                            // type and the person stored when the wait was armed.
                            await DisplayWelcomeActions(accessPoint);
                        }
                        else
                        {
                            _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, $"Access Granted received, but time exceeded ({Math.Round(timeSpan.TotalMilliseconds)} ms)");
                        }
                    }
                    catch (Exception exception)
                    {
                        var error = $"Access granted processing error: {exception.Message}";

                        _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Error, accessPoint.Name, error);

                        SendAccessPointError(_monitoringAcsDeviceComponents, accessPoint.Name, error);
                    }
                }
            }
            else
            {
                _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, messageArg.AccessPointName, "Access granted event skipped because not included in access point list.");
            }
        }

        /// <summary>
        /// Обработчик событий подтверждения прохода для турникета
        /// </summary>
        private async Task OnAccessGrantedGatewayReceived(SensorEventArgs messageArg)
        {
            // Handles gateway feedback after a card. Within AccessGrantedTimeoutMs of the card,
            // the worker is told to stop and the terminal asks the user to wait for the sensor
            // trigger; later signals do nothing here.
            if (!_isLicenseOk)
            {
                _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Warn, messageArg.AccessPointName, "Access granted gateway event skipped due to invalid licence");

                return;
            }

            if (_accessPoints.ContainsKey(messageArg.AccessPointName))
            {
                var accessPoint = _accessPoints[messageArg.AccessPointName];
                if (accessPoint.PortsEnable)
                {
                    // АКСЕС ГРАНТЕД ДЛЯ РИДЕРА
                    if ((DateTime.Now - accessPoint.CheckAccessGrantedGatewayStartTime).TotalMilliseconds <
                        accessPoint.RecognitionSettings.AccessGrantedTimeoutMs)
                    {
                        accessPoint.AccessGrantedGatewayTimeOutWorker?.Stop();
                        _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, "ACS gateway feedback received: Access Granted gateway");

                        // WaitVerification stays up for GatewayVerificationTimeoutMs, the same
                        // span in which OnDoorSensorReceived accepts the trigger.
                        DisplayService.Display(DisplayImageType.WaitVerification, _displays[accessPoint.RecognitionSettings.TerminalDll], accessPoint, _vkvUserScreenPicturesFolderName, _accessPointsLocks[accessPoint.Name], accessPoint.RecognitionSettings.GatewayVerificationTimeoutMs);

                        _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, "Waiting 'Start verification' trigger");
                    }
                }
            }
            else
            {
                _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, messageArg.AccessPointName, "Access granted gateway event skipped because not included in access point list.");
            }

            await Task.CompletedTask;
        } 

        /// <summary>
        /// Обработчик события состояния устройства
        /// </summary>
        private void NetwiegandWatchDogReceived(WatchDogEventArgs watchDogEvent)
        {
            // Creates the device component on first sight and sets PASS or NO_DATA from the
            // watchdog's connection flag.
            if (!_isLicenseOk)
            {
                return;
            }

            var deviceName = string.Format(_monitoringAcsDeviceTemplate, watchDogEvent.AccessPointName.Replace(".", "{dot}"));
            // Locks the same dictionary that MonitorElapsed locks, since both may add entries
            // concurrently; the status is set after the lock is released.
            lock (_monitoringAcsDeviceComponents)
            {
                if (!_monitoringAcsDeviceComponents.ContainsKey(deviceName))
                {
                    _monitoringAcsDeviceComponents[deviceName] =
                        new MonitoringComponent(null, _monitoringAcsDeviceName);
                    _monitoringAcsDeviceComponents[deviceName].Monitoring_SetFolder($@"{_monitoringAcsDeviceFolderName}/" + watchDogEvent.AccessPointName, false);
                    _monitoringAcsDeviceComponents[deviceName].Monitoring_SetParent(_monitoringComponent, false);
                }
            }
            _monitoringAcsDeviceComponents[deviceName].Monitoring_SetStatus(watchDogEvent.IsConnected ? MonitoringItemStatus.PASS : MonitoringItemStatus.NO_DATA);
        }

        /// <summary>
        /// Обработчик событий получения карты
        /// </summary>
        public async Task OnCardReceived(CardEventArgs cardEvent)
        {
            // Routes a reader event by checking, in order: the license, a known access point, the
            // keyboard code length, manual bypass, a lost recognition connection, and then the
            // access point's mode.
            if (!_isLicenseOk)
            {
                _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Warn, cardEvent.AccessPointName, "Card received event skipped due to invalid licence");

                return;
            }

            try
            {
                if (_accessPoints.ContainsKey(cardEvent.AccessPointName))
                {
                    var accessPoint = _accessPoints[cardEvent.AccessPointName];

                    // A code whose length equals KeyboardCodeLength is a keypad entry and is
                    // forwarded unchanged; any other length is handled as a card.
                    if (cardEvent.CardCode?.Length == accessPoint.RecognitionSettings.KeyboardCodeLength)
                    {
                        await ProcessingKeyboardEvent(cardEvent);
                    }
                    else
                    {
                        if (accessPoint.ManualBypassActivated)
                        {
                            await ProcessingBypass(cardEvent, BypassMode.Manual);
                        }
                        else if (_isRecognitionEventsProviderConnectionLost)
                        {
                            // With the recognition event stream down, cards pass without a face
                            // check through the Emergency bypass.
                            await ProcessingBypass(cardEvent, BypassMode.Emergency);
                        }
                        else
                        {
                            switch (accessPoint.RecognitionMode)
                            {
                                case RecognitionMode.VerificationCardAndFace:
                                    {
                                        await ProcessingVerificationISEvent_FaceAndCard(cardEvent);
                                        break;
                                    }
                                case RecognitionMode.VerificationFaceAndCard:
                                case RecognitionMode.VerificationGateway:
                                    {
                                        await ProcessingVerificationISEvent_CardAndFace(cardEvent);
                                        break;
                                    }
                                case RecognitionMode.Hybrid:
                                    {
                                        // Synchronous, because it only stores the card and shows a
                                        // prompt.
                                        ProcessingVerificationHybridModeISEvent(cardEvent);
                                        break;
                                    }
                                case RecognitionMode.Identification:
                                    {
                                        // In identification mode a card acts as a direct pass
                                        // through the bypass path.
                                        await ProcessingBypass(cardEvent, BypassMode.ByCard);
                                        break;
                                    }

                            }
                        }
                    }
                }
                else
                {
                    _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, cardEvent.AccessPointName, "Card event skipped because not included in access point list.");
                    return;
                }
            }
            catch (Exception e)
            {
                var error = $"Failed to process card event. Card code: {cardEvent.CardCode}. Card number: {cardEvent.CardNumber}. {e.Message}";

                _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Error, cardEvent.AccessPointName, error);

                SendAccessPointError(_monitoringAcsDeviceComponents, cardEvent.AccessPointName, error);
            }
        }

        /// <summary>
        /// Sends an error and FAIL to the first matching component among three keys tried in order:
        /// the raw name, the device key and the terminal key. E.g. "Gate.1" on the terminal
        /// dictionary matches "Access Points.Gate{dot}1.Terminal". If none exists, the error is
        /// dropped.
        /// </summary>
        private static void SendAccessPointError(Dictionary<string, IMonitoringComponent> monitoringComponents, string accessPointName, string errorMessage)
        {
            var escapedName = accessPointName.Replace(".", "{dot}");
            // Locks the passed dictionary, the same object that MonitorElapsed and
            // NetwiegandWatchDogReceived lock when adding device components.
            lock (monitoringComponents)
            {
                var componentName = new[] { accessPointName, string.Format(_monitoringAcsDeviceTemplate, escapedName), string.Format(_monitoringTerminalTemplate, escapedName) }
                    .FirstOrDefault(monitoringComponents.ContainsKey);

                if (componentName != null)
                {
                    monitoringComponents[componentName].Monitoring_SendError(errorMessage);
                    monitoringComponents[componentName].Monitoring_SetStatus(MonitoringItemStatus.FAIL);
                }
            }
        }

        /// <summary>
        /// Обработка события KEYBOARD
        /// </summary>
        public async Task ProcessingKeyboardEvent(CardEventArgs cardEvent)
        {
            // Forwards a keypad code to the ACS, keeping codes at least KeyboardTimeoutMs apart
            // per access point by waiting rather than dropping.
            var accessPoint = _accessPoints[cardEvent.AccessPointName];

            // ПРОВЕРКА ТАЙМАУТА ДЛЯ КЛАВИАТУРЫ

            var sinceKeyboardEvent = DateTime.Now - accessPoint.LastKeyboardEventTime;

            // E.g. with a 2000 ms timeout and the last code sent 500 ms ago, the method waits 2000
            // − 500 = 1500 ms. A timeout of 0 or less disables the wait.
            if (accessPoint.RecognitionSettings.KeyboardTimeoutMs > 0 && sinceKeyboardEvent.TotalMilliseconds < accessPoint.RecognitionSettings.KeyboardTimeoutMs)
            {
                // ОЖИДАНИЕ - ЧТО БЫ НЕ СПАМИЛИ
                await Task.Delay(accessPoint.RecognitionSettings.KeyboardTimeoutMs - (int)sinceKeyboardEvent.TotalMilliseconds);
            }

            _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, cardEvent.AccessPointName, $"Send keyboard code: '{cardEvent.CardCode}'");

            // Отправка кода карты в ACS

            try
            {
                // The raw code is sent without CardFormatter encoding, on the access point's own
                // Wiegand output.
                var acsDevice = _acsDevices[accessPoint.RecognitionSettings.AcsDeviceDll];
                if (acsDevice != null)
                {
                    await acsDevice.SendCardCode(accessPoint.WiegandOutIP, accessPoint.WiegandOutNum, cardEvent.CardCode, accessPoint.Name);
                }
            }
            catch (Exception e)
            {
                var message = $"Failed to process keyboard event. Card code: {cardEvent.CardCode}. Card number: {cardEvent.CardNumber}. {e.Message}";
                _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Error, accessPoint.Name, message);

                SendAccessPointError(_monitoringAcsDeviceComponents, accessPoint.Name, message);
            }

            // Stamped after the send attempt, whether it failed or not, so the next wait counts
            // from here.
            accessPoint.LastKeyboardEventTime = DateTime.Now;
        }

        /// <summary>
        /// Идентификация – Проверка неистечения таймаута для нового распознавания лица
        /// </summary>
        public bool StartSession(AccessPoint accessPoint, string personId = "", int similarity = 100)
        {
            // Decides under the access point's lock whether a new pass may start. A pass needs a
            // score that reaches Similarity, an access point that is not held, and at least
            // DisplayIntervalMs since LastDetectionTime. That becomes DisplayIntervalMs +
            // PauseAfterRecognitionMs when the same person was the last one granted. With the
            // defaults, a call without a score counts as a full match.
            bool start = false;
            lock (_accessPointsLocks[accessPoint.Name])
            {
                var sinceDetection = DateTime.Now - accessPoint.LastDetectionTime;

                var responseDelay = accessPoint.RecognitionSettings.DisplayIntervalMs;

                if (similarity >= accessPoint.RecognitionSettings.Similarity
                    && !string.IsNullOrEmpty(personId)
                    && accessPoint.LastGrantedPersonId == personId)
                {
                    // E.g. 3000 + 5000 = 8000 ms must pass before the same person can pass again.
                    _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, $"Attempt to pass again, extended timeout will be used (PAUSE AFTER RECOGNITION = {accessPoint.RecognitionSettings.PauseAfterRecognitionMs} ms)");

                    responseDelay += accessPoint.RecognitionSettings.PauseAfterRecognitionMs;
                }

                // Inside the window nothing changes and false is returned, so the timestamp of the
                // running session is kept.
                if (sinceDetection.TotalMilliseconds >= responseDelay)
                {
                    if (similarity >= accessPoint.RecognitionSettings.Similarity && !accessPoint.IsHolded)
                    {
                        start = true;
                        accessPoint.LastDetectionTime = DateTime.Now;
                    }
                    else
                    {
                        // Once the window has passed, a failed attempt clears the stamp instead of
                        // renewing it, so it does not open a new blocking window.
                        accessPoint.LastDetectionTime = DateTime.MinValue;
                    }
                }
            }
            return start;
        }

        /// <summary>
        /// Обработка события BYPASS (сценарий с обходом распознавания, настроенный на ридер или по каналу экстренного обхода через Event tester)
        /// </summary>
        public async Task ProcessingBypass(CardEventArgs cardEvent, BypassMode bypassMode)
        {
            // Passes a card without face verification in three flavours that differ only in their
            // log prefix. It needs Wiegand output and a card known to the local database.
            // StartSession, called with the mapped person id, enforces the same display interval
            // as face passes.
            using var db = new DatabaseService();
            {
                var logTemplateBypassMode = "";

                // ByCard adds no prefix, while Emergency and Manual prefix each log and error
                // message.
                if (bypassMode == BypassMode.ByCard)
                {
                    logTemplateBypassMode = "";
                }
                else if (bypassMode == BypassMode.Emergency)
                {
                    logTemplateBypassMode = "Emergency bypass. ";
                }
                else if (bypassMode == BypassMode.Manual)
                {
                    logTemplateBypassMode = "Manual bypass. ";
                }

                try
                {
                    if (_accessPoints.ContainsKey(cardEvent.AccessPointName))
                    {
                        var accessPoint = _accessPoints[cardEvent.AccessPointName];
                        _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, $"Card presented to reader. Card code: '{cardEvent.CardCode}', Card number: '{cardEvent.CardNumber}'");

                        // Для получения карты должно быть выключено распознавание, есть на контроллере и подключен ридер (настройка "Взять карту из ридера")
                        if (accessPoint.RecognitionSettings.UseWiegand && !string.IsNullOrEmpty(accessPoint.WiegandOutIP))
                        {
                            try
                            {
                                // A null id means the card is unknown locally, and the else branch
                                // logs it with the unfinished-session message.
                                var faceRecognitionId = await db.SelectFaceRecognitionIdByCardNum(cardEvent.CardNumber);
                                
                                // ПРОВЕРКА ТАЙМАУТА РАСПОЗНАВАНИЙ

                                if (faceRecognitionId != null && StartSession(accessPoint, faceRecognitionId))
                                {
                                    _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, $"{logTemplateBypassMode}Send card code ({cardEvent.CardCode})");

                                    // Stored for DisplayWelcomeActions, which looks up the
                                    // cardholder's photo by this card number.
                                    accessPoint.LastIdentificatorEvent = cardEvent;

                                    accessPoint.LastSentCardCode = cardEvent.CardCode;
                                    // The Card type makes DisplayWelcomeActions take its card
                                    // branch.
                                    accessPoint.AccessGrantedType = AccessGrantedType.Card;

                                    // Отправка кода карты

                                    try
                                    {
                                        // The card code from the reader is forwarded unchanged. A
                                        // send failure is reported, but PassCard and the notifier
                                        // still run.
                                        var acsDevice = _acsDevices[accessPoint.RecognitionSettings.AcsDeviceDll];
                                        if (acsDevice != null)
                                        {
                                            await acsDevice.SendCardCode(accessPoint.WiegandOutIP, accessPoint.WiegandOutNum, cardEvent.CardCode, accessPoint.Name);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Error, accessPoint.Name, ex.Message);

                                        SendAccessPointError(_monitoringAcsDeviceComponents, accessPoint.Name, ex.Message);
                                    }

                                    await PassCard(accessPoint);

                                    SendNotifierEvent(accessPoint.Name, cardEvent.CardCode, "CardPresented");
                                }
                                else
                                {
                                    _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, $"{logTemplateBypassMode}Card forwarding ignored. Skip event, previous session not finished yet");
                                }
                            }
                            catch (Exception e)
                            {
                                var error = $"{logTemplateBypassMode}Failed to send card code: {e.Message}";

                                _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Warn, accessPoint.Name, error);

                                SendAccessPointError(_monitoringAcsDeviceComponents, accessPoint.Name, error);
                            }
                        }
                    }
                    else
                    {
                        _logger.Write(LogType.WRN, $"{logTemplateBypassMode}AP: {cardEvent.AccessPointName} not found in configuration dictionary");
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogAccessPoint(NLog.LogLevel.Error, cardEvent.AccessPointName, ex.Message);

                    SendAccessPointError(_monitoringAcsDeviceComponents, cardEvent.AccessPointName, ex.Message);
                }
            }
        }

        /// <summary>
        /// Верификация 1:1 – Сначала лицо: сохранение дескриптора и ожидание карты
        /// </summary>
        private RecognitionEventData OnVerificationFaceFirstEvent(RecognitionEventData recognitionEvent, AccessPoint accessPoint)
        {
            // Face-first step of card-and-face verification: the face event is stored as the
            // descriptor that a card will be checked against, and then the card is awaited.
            try
            {
                var sinceVerification = DateTime.Now - accessPoint.LastVerificationTime; // Время с момента последней верификации
                var sinceDetection = DateTime.Now - accessPoint.LastDetectionTime; // Время с момента последнего сохранения лица

                // A new descriptor is taken only when the last verification is at least
                // DisplayIntervalMs + 500 ms back (e.g. 3500 ms) and the last stored face is at
                // least VerificationTimeoutMs old, so repeated frames do not restart a waiting
                // period.
                if (sinceVerification.TotalMilliseconds >= accessPoint.RecognitionSettings.DisplayIntervalMs + 500
                    && sinceDetection.TotalMilliseconds >= accessPoint.RecognitionSettings.VerificationTimeoutMs)
                {
                    accessPoint.LastRecognitionEvent = recognitionEvent;

                    _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, "Recognition event received. Descriptor saved.");

                    // LastDetectionTime opens the window in which
                    // ProcessingVerificationISEvent_FaceAndCard accepts the card.
                    accessPoint.LastDetectionPhotoId = recognitionEvent.DetectedFaceId;
                    accessPoint.LastDetectionTime = DateTime.Now;

                    // With a timeout of 0 no prompt is shown, and the card handler then accepts a
                    // card at any time.
                    if (accessPoint.RecognitionSettings.VerificationTimeoutMs > 0)
                    {
                        DisplayService.Display(DisplayImageType.PresentCard, _displays[accessPoint.RecognitionSettings.TerminalDll], accessPoint, _vkvUserScreenPicturesFolderName, _accessPointsLocks[accessPoint.Name], accessPoint.RecognitionSettings.VerificationTimeoutMs);
                    }

                    _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, "Waiting for card. . .");
                }
                else if (accessPoint.LastRecognitionEvent != null
                         && recognitionEvent.PersonId == accessPoint.LastRecognitionEvent.PersonId
                         && recognitionEvent.Score > accessPoint.LastRecognitionEvent.Score)
                {
                    // Inside the window, a better-scoring frame of the same person replaces the
                    // descriptor without extending the window.
                    accessPoint.LastRecognitionEvent = recognitionEvent;

                    _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, "Recognition event received. Descriptor updated.");
                }
            }
            catch (Exception e)
            {
                _logger.LogAccessPoint(NLog.LogLevel.Error, recognitionEvent.CameraName, e.Message);

                SendAccessPointError(_monitoringAcsDeviceComponents, accessPoint.Name, e.Message);
            }

            // The event is always returned, so SearchFace sees it as handled.
            return recognitionEvent;
        }

        /// <summary>
        /// Верификация 1:1 – Карта прислана после лица
        /// </summary>
        private async Task ProcessingVerificationISEvent_FaceAndCard(CardEventArgs cardEvent)
        {
            // Card step after a stored face. The card is accepted if it arrives within
            // VerificationTimeoutMs of the face, or at any time when the timeout is 0, and the
            // cardholder's enrolled face is then compared with the stored descriptor.
            try
            {
                if (_accessPoints.ContainsKey(cardEvent.AccessPointName))
                {
                    var accessPoint = _accessPoints[cardEvent.AccessPointName];

                    var sinceDetection = DateTime.Now - accessPoint.LastDetectionTime;

                    _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, $"Card presented to reader. Card code: '{cardEvent.CardCode}', Card number: '{cardEvent.CardNumber}'");

                    // With no recent stored face, LastDetectionTime is MinValue or old, so a
                    // positive timeout fails this test and the user is asked to look at the
                    // camera.
                    if (accessPoint.RecognitionSettings.VerificationTimeoutMs == 0
                        || (accessPoint.RecognitionSettings.VerificationTimeoutMs > 0 && sinceDetection.TotalMilliseconds <= accessPoint.RecognitionSettings.VerificationTimeoutMs))
                    {
                        // Stamped before the outcome is known, so both success and failure hold
                        // off new face descriptors for DisplayIntervalMs + 500 ms.
                        accessPoint.LastVerificationTime = DateTime.Now;

                        if (!string.IsNullOrEmpty(cardEvent.CardNumber))
                        {
                            using (var db = new DatabaseService())
                            {
                                var faceRecognitionId = await db.SelectFaceRecognitionIdByCardNum(cardEvent.CardNumber);

                                if (!string.IsNullOrEmpty(faceRecognitionId))
                                {
                                    var similarity = 0;

                                    try
                                    {
                                        if (_faceRecognition != null)
                                        {
                                            // VerifyPerson returns a fraction, which is turned
                                            // into a percentage as in identification, e.g. 0.91 →
                                            // 91.
                                            var score = await _faceRecognition.VerifyPerson(faceRecognitionId, accessPoint.LastRecognitionEvent);
                                            similarity = (int)(score * 100);
                                        }
                                    }
                                    catch (Exception exception)
                                    {
                                        _monitoringRecognitionApiComponent?.Monitoring_SendError(exception.Message);
                                        _monitoringRecognitionApiComponent?.Monitoring_SetStatus(MonitoringItemStatus.FAIL);

                                        throw;
                                    }

                                    if (similarity >= accessPoint.RecognitionSettings.Similarity)
                                    {
                                        _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, $"Verification: OK. Score: {similarity}. Card owner is: {accessPoint.LastRecognitionEvent.PersonName}");

                                        // GetCardCode either encodes the reader's number or
                                        // forwards its raw code, depending on the access point
                                        // settings.
                                        await ExecuteDeviceCommands(faceRecognitionId, GetCardCode(cardEvent), accessPoint);

                                        ConfigurationService.GrantingAccessPreSet(accessPoint);
                                    }
                                    else
                                    {
                                        _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, $"Verification: Fail. Score: {similarity}. Threshold not passed.");

                                        DisplayService.Display(DisplayImageType.VerificationFailed, _displays[accessPoint.RecognitionSettings.TerminalDll], accessPoint, _vkvUserScreenPicturesFolderName, _accessPointsLocks[accessPoint.Name], accessPoint.RecognitionSettings.DisplayIntervalMs);
                                    }

                                    // The return skips the card-not-found message below, which is
                                    // reached when the card number is empty or unknown locally.
                                    return;
                                }
                            }
                        }

                        _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Warn, accessPoint.Name, $"Card owner not found by card in local DB. Card number: '{cardEvent.CardNumber}', Card code: '{cardEvent.CardCode}'");

                        DisplayService.Display(DisplayImageType.CardNotFound, _displays[accessPoint.RecognitionSettings.TerminalDll], accessPoint, _vkvUserScreenPicturesFolderName, _accessPointsLocks[accessPoint.Name], accessPoint.RecognitionSettings.DisplayIntervalMs);
                    }
                    else
                    {
                        DisplayService.Display(DisplayImageType.LookAtTheCamera, _displays[accessPoint.RecognitionSettings.TerminalDll], accessPoint, _vkvUserScreenPicturesFolderName, _accessPointsLocks[accessPoint.Name], accessPoint.RecognitionSettings.DisplayIntervalMs);
                    }
                }
                else
                {
                    _logger.Write(LogType.WRN, $"AP: {cardEvent.AccessPointName} not found in configuration dictionary");
                }
            }
            catch (Exception ex)
            {
                _logger.LogAccessPoint(NLog.LogLevel.Error, cardEvent.AccessPointName, ex.Message);

                SendAccessPointError(_monitoringAcsDeviceComponents, cardEvent.AccessPointName, ex.Message);
            }
        }

        /// <summary>
        /// Поиск лица по кадру снятому с IP-камеры
        /// </summary>
        public async Task<RecognitionEventData?> SearchFace(SKImage image, string terminalName)
        {
            // Entry point for terminals that send a camera frame. The frame is searched through
            // the API, the hit is marked as coming from the terminal, and it then runs through the
            // normal face pipeline.
            if (_faceRecognition == null)
            {
                return null;
            }

            // Finds the access point by Name and throws when none matches; with a null API, null
            // has already been returned before this check.
            var accessPoint = _accessPoints.FirstOrDefault(i => i.Value.Name == terminalName).Value ??
                              throw new Exception($"Invalid terminal name ({terminalName}): can't find access point in configuration");

            var searchResult = await _faceRecognition.SearchFace(image, accessPoint.Name);
            if (searchResult != null)
            {
                // Needed for external-terminal access points, which drop events without this flag.
                searchResult.EventFromTerminal = true;

                // Waits 500 ms before the hit is processed.
                await Task.Delay(500);

                // A non-null handler result is returned as the answer. Null means the event was
                // dropped, and then the raw search result goes back with Score set to 0.
                var result = await OnFaceRecognitionEvent(searchResult);

                if (result != null)
                {
                    return result;
                }

                searchResult.Score = 0;
            }

            return searchResult;
        }

        /// <summary>
        /// Верификация 1:1 – Распознавание лица
        /// </summary>
        private async Task<RecognitionEventData?> OnVerificationFaceSecondEvent(RecognitionEventData recognitionEvent, AccessPoint accessPoint)
        {
            // Face-second step of verification. It checks that the access point is inside its
            // verification window, looks up the person mapped to the stored card, and verifies the
            // face against that person. It returns the event with the verification score on a
            // completed check, or null otherwise.
            RecognitionEventData result = null;

            try
            {
                var sinceReaderEvent = DateTime.Now - accessPoint.LastReaderEventTime; // Время с момента получения события карты
                var sinceVerification = DateTime.Now - accessPoint.LastVerificationTime; // Время с момента последней верификации

                // Gateway: the face must come within VerificationTimeoutMs of the sensor trigger
                // and at least DisplayIntervalMs + PauseAfterRecognitionMs after the last
                // verification. Ordinary access point: manual bypass must be off, the face must
                // fall between PreVerificationTimeoutMs and VerificationTimeoutMs after the card
                // (e.g. 500–5000 ms), and at least DisplayIntervalMs must have passed since the
                // last verification.
                var isReadyForVerification = (accessPoint.RecognitionMode == RecognitionMode.VerificationGateway)
                    ? ((DateTime.Now - accessPoint.LastDetectionTimeForGate).TotalMilliseconds < accessPoint.RecognitionSettings.VerificationTimeoutMs
                        && sinceVerification.TotalMilliseconds >= accessPoint.RecognitionSettings.DisplayIntervalMs + accessPoint.RecognitionSettings.PauseAfterRecognitionMs) // Условия выполнения Верификации для турникета
                    
                    : (!accessPoint.ManualBypassActivated
                       && sinceReaderEvent.TotalMilliseconds >= accessPoint.RecognitionSettings.PreVerificationTimeoutMs
                       && sinceReaderEvent.TotalMilliseconds <= accessPoint.RecognitionSettings.VerificationTimeoutMs
                       && sinceVerification.TotalMilliseconds >= accessPoint.RecognitionSettings.DisplayIntervalMs); // Условия выполнения Верификации для обычной точки доступа

                if (isReadyForVerification)
                {
                    // Gateway faces also need the trigger flag that OnDoorSensorReceived sets.
                    if (accessPoint.RecognitionMode == RecognitionMode.VerificationGateway
                        && !accessPoint.IsVerificationAvailableForGate)
                    {
                        return result; // ПРОХОД ПО ТУРНИКЕТУ - ТЕКУЩЕЕ ВРЕМЯ НЕ РАВНО ВРЕМЕНИ МОМЕНТУ ПРИХОДА СОБЫТИЯ "Start verification" ОТ ОДНОЙ ИЗ КАМЕР ТУРНИКЕТА
                    }

                    _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, $"Recognition event received ({recognitionEvent.EventId})");

                    // The card stored by ProcessingVerificationISEvent_CardAndFace when it was
                    // read.
                    var cardEvent = accessPoint.LastIdentificatorEvent; // ОБЪЕКТ С ИНФОРМАЦИЕЙ ПО КАРТЕ, ПОЛУЧЕННОЙ ОТ УСТРОЙСТВА СЧИТЫВАНИЯ, ФИКСА. УЖЕ СУЩЕСТВУЮЩИЙ, ИЗНАЧАЛЬНО СОЗДАЕТСЯ ПРИ ПОЛУЧЕНИИ КОДА КАРТЫ ОТ УСТРОЙСТВА (ФИКСЫ)
                    using var db = new DatabaseService();
                    {
                        // Поиск по карте

                        var faceRecognitionId = await db.SelectFaceRecognitionIdByCardNum(cardEvent.CardNumber);

                        if (!string.IsNullOrEmpty(faceRecognitionId))
                        {
                            var similarity = 0;
                            try
                            {
                                if (_faceRecognition != null)
                                {
                                    var score = await _faceRecognition.VerifyPerson(faceRecognitionId, recognitionEvent);
                                    similarity = (int)(score * 100);
                                }
                            }
                            catch (Exception exception)
                            {
                                _monitoringRecognitionApiComponent?.Monitoring_SendError(exception.Message);
                                _monitoringRecognitionApiComponent?.Monitoring_SetStatus(MonitoringItemStatus.FAIL, false);

                                throw;
                            }


                            // The threshold here is Similarity; the hybrid verification path uses
                            // LowSimilarity instead.
                            if (similarity >= accessPoint.RecognitionSettings.Similarity)
                            {
                                // On success the reader time goes to MinValue, which closes the
                                // window so later frames cannot reuse this card; the gate trigger
                                // time is cleared the same way.
                                accessPoint.LastVerificationTime = DateTime.Now;
                                accessPoint.LastReaderEventTime = DateTime.MinValue;
                                accessPoint.LastDetectionTimeForGate = DateTime.MinValue; // Только для турникета. Устанавливается в значении, когда распознавание уже прошло

                                _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, $"Verification: OK. Score: {similarity}. PersonID: {faceRecognitionId}, Card: {cardEvent.CardNumber}");

                                // Код карты в hex формате
                                var cardCode = GetCardCode(cardEvent);

                                // Отправка кода карты
                                await ExecuteDeviceCommands(faceRecognitionId, cardCode, accessPoint);

                                ConfigurationService.GrantingAccessPreSet(accessPoint);
                            }
                            else
                            {
                                _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name,
                                    $"Verification: Fail. Score: {similarity}. Threshold not passed. Card: '{accessPoint.LastIdentificatorEvent.CardNumber}'. PERSON ID: {recognitionEvent.PersonId}");

                                DisplayService.Display(DisplayImageType.VerificationFailed,
                                    _displays[accessPoint.RecognitionSettings.TerminalDll],
                                    accessPoint, _vkvUserScreenPicturesFolderName,
                                    _accessPointsLocks[accessPoint.Name],
                                    accessPoint.RecognitionSettings.DisplayIntervalMs);
                            }

                            // The score is replaced by the verification score for both outcomes,
                            // e.g. 87 → 0.87. An unknown card leaves the result null.
                            result = recognitionEvent;
                            result.Score = similarity / 100d;
                        }
                        else
                        {
                            _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Warn, accessPoint.Name, $"Card owner not found by card in local DB. Card: '{accessPoint.LastIdentificatorEvent.CardNumber}'");

                            DisplayService.Display(DisplayImageType.CardNotFound, _displays[accessPoint.RecognitionSettings.TerminalDll], accessPoint, _vkvUserScreenPicturesFolderName, _accessPointsLocks[accessPoint.Name], accessPoint.RecognitionSettings.DisplayIntervalMs);
                        }
                    }
                }
                else
                {
                    _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, "Recognition event received. Skip event, access point not ready for verification");
                }
            }
            catch (Exception e)
            {
                _logger.LogAccessPoint(NLog.LogLevel.Error, recognitionEvent.CameraName, e.Message);

                SendAccessPointError(_monitoringAcsDeviceComponents, accessPoint.Name, e.Message);
            }

            return result;
        }

        /// <summary>
        /// Верификация 1:1 – Карта прислана
        /// </summary>
        private async Task ProcessingVerificationISEvent_CardAndFace(CardEventArgs cardEvent)
        {
            // Card-first step: stores the card and its time so that OnVerificationFaceSecondEvent
            // can verify the next face. Gateways also forward the card to the turnstile controller
            // at once and arm the gateway feedback timer.
            try
            {
                if (_accessPoints.ContainsKey(cardEvent.AccessPointName))
                {
                    var accessPoint = _accessPoints[cardEvent.AccessPointName];

                    var sinceReaderEvent = DateTime.Now - accessPoint.LastReaderEventTime;

                    if (accessPoint.RecognitionMode == RecognitionMode.VerificationGateway)
                    {
                        // ТУРНИКЕТ

                        // ПРОВЕРКА ТАЙМАУТА РАСПОЗНАВАНИЙ

                        if (sinceReaderEvent.TotalMilliseconds >= accessPoint.RecognitionSettings.GatewayVerificationTimeoutMs)
                        {
                            // A new gateway card is accepted only after
                            // GatewayVerificationTimeoutMs since the previous one. Afterwards
                            // IsVerificationAvailableForGate is cleared, so faces must wait for
                            // the door sensor trigger.
                            _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, $"Card presented to reader. Card code: '{cardEvent.CardCode}', Card number: '{cardEvent.CardNumber}'");

                            accessPoint.LastIdentificatorEvent = cardEvent;
                            accessPoint.LastReaderEventTime = DateTime.Now;

                            // The timer is armed before the code is sent, so its start time comes
                            // before any controller feedback to this send.
                            StartAccessGrantedGatewayTimer(accessPoint);

                            // ОТПРАВКА КОДА КАРТЫ В ТУРНИКЕТ

                            try
                            {
                                var acsDevice = _acsDevices[accessPoint.RecognitionSettings.AcsDeviceDll];
                                if (acsDevice != null)
                                {
                                    // Gateway forwarding uses output number 0, while
                                    // ExecuteDeviceCommands later uses 1 for the verified code.
                                    await acsDevice.SendCardCode(accessPoint.WiegandOutIP, 0, cardEvent.CardCode, accessPoint.Name);
                                }
                            }
                            catch (Exception e)
                            {
                                _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Error, accessPoint.Name, e.Message);

                                SendAccessPointError(_monitoringAcsDeviceComponents, accessPoint.Name, e.Message);
                            }

                            // ЗАПУСК ТАЙМАУТА ДЛЯ РАСПОЗНАВАНИЯ

                            accessPoint.IsVerificationAvailableForGate = false;
                        }
                        else
                        {
                            _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, "Card presented to reader. Skip reader event, session has not finished yet");
                        }

                    }
                    else
                    {
                        // ОБЫЧНАЯ ЛОГИКА - ПРИШЛА КАРТА

                        if (sinceReaderEvent.TotalMilliseconds >= accessPoint.RecognitionSettings.VerificationTimeoutMs)
                        {
                            // Ordinary modes accept a card once VerificationTimeoutMs has passed
                            // since the last one, and show the camera prompt for the whole window,
                            // e.g. 500 + 5000 = 5500 ms.
                            _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, $"Card presented to reader. Card code: '{cardEvent.CardCode}', Card number: '{cardEvent.CardNumber}'");
                            _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, "Waiting for face recognition . . .");

                            accessPoint.LastIdentificatorEvent = cardEvent;
                            accessPoint.LastReaderEventTime = DateTime.Now;

                            DisplayService.Display(DisplayImageType.LookAtTheCamera, _displays[accessPoint.RecognitionSettings.TerminalDll], accessPoint, _vkvUserScreenPicturesFolderName, _accessPointsLocks[accessPoint.Name], (accessPoint.RecognitionSettings.PreVerificationTimeoutMs + accessPoint.RecognitionSettings.VerificationTimeoutMs));
                        }
                        else
                        {
                            _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, "Card presented to reader. Skip reader event, session has not finished yet");
                        }
                    }
                }
                else
                {
                    _logger.Write(LogType.WRN, $"AP: {cardEvent.AccessPointName} not found in configuration dictionary");
                }
            }
            catch (Exception ex)
            {
                _logger.LogAccessPoint(NLog.LogLevel.Error, cardEvent.AccessPointName, ex.Message);

                SendAccessPointError(_monitoringAcsDeviceComponents, cardEvent.AccessPointName, ex.Message);
            }
        }

        #region VerificationCardAndFace

        /// <summary>
        /// Обработка событий распознавания лица для режима Hybrid (идентификация)
        /// </summary>
        private async Task ProcessingIdentificationHybridMode(RecognitionEventData messageArg)
        {
            // Identification step of hybrid mode, which mirrors StartSession without its lock. The
            // repeat pause applies when the face matches LastFRid. LastDetectionTime is stamped
            // before the score check and cleared again on a low score.
            try
            {
                var similarity = (int)(messageArg.Score * 100);
                if (_accessPoints.ContainsKey(messageArg.CameraName))
                {
                    var accessPoint = _accessPoints[messageArg.CameraName];
                    var sinceDetection = DateTime.Now - accessPoint.LastDetectionTime;

                    var responseDelay = accessPoint.RecognitionSettings.DisplayIntervalMs;

                    if (similarity >= accessPoint.RecognitionSettings.Similarity && !string.IsNullOrEmpty(accessPoint.LastFRid) && accessPoint.LastFRid == messageArg.PersonId)
                    {
                        responseDelay += accessPoint.RecognitionSettings.PauseAfterRecognitionMs;
                    }

                    // Events inside the window are dropped without logging.
                    if (sinceDetection.TotalMilliseconds >= responseDelay)
                    {
                        accessPoint.LastDetectionTime = DateTime.Now;

                        if (similarity >= accessPoint.RecognitionSettings.Similarity)
                        {
                            _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, $"Recognition event received (NAME: {messageArg.PersonName}, SIMILARITY: {similarity}, PERSON ID: {messageArg.PersonId})");

                            // Персона найдена в пороге

                            var cardNumber = await GetCardNumber(messageArg, accessPoint);

                            _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, "Check score: OK");

                            var faceRecognitionId = messageArg.PersonId;

                            // As in identification, -1 with Wiegand output means there is nothing
                            // to send; without Wiegand output the flow continues with an empty
                            // code.
                            if (accessPoint.RecognitionSettings.UseWiegand && cardNumber == -1)
                            {
                                _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Warn, accessPoint.Name, $"Card owner not found by card in local DB. Card number: '{cardNumber}'");

                                if (accessPoint.RecognitionSettings.DisplayCardNotFound && !string.IsNullOrEmpty(accessPoint.TerminalIP))
                                {
                                    DisplayService.Display(DisplayImageType.CardNotFound, _displays[accessPoint.RecognitionSettings.TerminalDll], accessPoint, _vkvUserScreenPicturesFolderName, _accessPointsLocks[accessPoint.Name], accessPoint.RecognitionSettings.DisplayIntervalMs);
                                }

                                return;
                            }
                            else
                            {
                                var cardCode = string.Empty;

                                // Encodes whenever a number was found, even without Wiegand
                                // output; ExecuteDeviceCommands decides whether the code is sent.
                                if (cardNumber != -1)
                                {
                                    cardCode = CardFormatter.Encode(cardNumber, accessPoint.RecognitionSettings.CardCodeMask, accessPoint.RecognitionSettings.Facility, accessPoint.RecognitionSettings.Parity, accessPoint.RecognitionSettings.VariableLengthCardCode, accessPoint.RecognitionSettings.ReverseCardCodeBytes);
                                }

                                PersonInfo? person = null;

                                if (string.IsNullOrEmpty(messageArg.PersonName))
                                {
                                    try
                                    {
                                        if (_faceRecognition != null)
                                        {
                                            person = await _faceRecognition.GetPerson(messageArg.PersonId);
                                        }
                                    }
                                    catch (Exception exception)
                                    {
                                        _monitoringRecognitionApiComponent?.Monitoring_SendError(exception.Message);
                                        _monitoringRecognitionApiComponent?.Monitoring_SetStatus(MonitoringItemStatus.FAIL);

                                        throw;
                                    }
                                }
                                else
                                {
                                    person = Common.Functions.ParsePersonInfo(messageArg.PersonName);
                                }

                                await ExecuteDeviceCommands(faceRecognitionId, cardCode, accessPoint, person);

                                // The preset comes after the device commands, unlike in the plain
                                // identification handler.
                                ConfigurationService.GrantingAccessPreSet(accessPoint);

                            }
                        }
                        else
                        {
                            _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, $"Recognition event received (SIMILARITY: {similarity} FACE: {messageArg.DetectedFaceId})");
                            _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, "Check score: Threshold NOT passed");

                            // Clears the stamp set above, so a failed score does not block the
                            // next face.
                            accessPoint.LastDetectionTime = DateTime.MinValue;

                            if (accessPoint.RecognitionSettings.DisplayFaceNotRecognized && !string.IsNullOrEmpty(accessPoint.TerminalIP))
                            {
                                DisplayService.Display(DisplayImageType.IdentificationFaceNotRecognized, _displays[accessPoint.RecognitionSettings.TerminalDll], accessPoint, _vkvUserScreenPicturesFolderName, _accessPointsLocks[accessPoint.Name], accessPoint.RecognitionSettings.DisplayIntervalMs);
                            }

                            // Same fallback card code as in identification mode.
                            if (!string.IsNullOrEmpty(accessPoint.RecognitionSettings.FailedRecognitionCardNumber))
                            {
                                // Отправка кода карты

                                try
                                {
                                    var acsDevice = _acsDevices[accessPoint.RecognitionSettings.AcsDeviceDll];
                                    if (acsDevice != null)
                                    {
                                        await acsDevice.SendCardCode(accessPoint.WiegandOutIP, accessPoint.WiegandOutNum, CardFormatter.Encode(Convert.ToInt64(accessPoint.RecognitionSettings.FailedRecognitionCardNumber), accessPoint.RecognitionSettings.CardCodeMask, accessPoint.RecognitionSettings.Facility, accessPoint.RecognitionSettings.Parity, accessPoint.RecognitionSettings.VariableLengthCardCode, accessPoint.RecognitionSettings.ReverseCardCodeBytes), accessPoint.Name);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Error, accessPoint.Name, ex.Message);

                                    SendAccessPointError(_monitoringAcsDeviceComponents, accessPoint.Name, ex.Message);
                                }
                            }
                        }
                    }
                }
                else
                {
                    _logger.Write(LogType.WRN, $"AP: {messageArg.CameraName} not found in configuration dictionary");
                }
            }
            catch (Exception exception)
            {
                // Errors are only logged; no monitoring component is flagged on this path.
                _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Error, messageArg.CameraName, exception.Message);
            }
        }

        /// <summary>
        /// Обработка событий распознавания лица для режима Hybrid для режима верификации (без поиска карты)
        /// </summary>
        private async Task ProcessingVerificationHybridModeFREvent(RecognitionEventData messageArg)
        {
            // Verification step of hybrid mode for a face that arrives while a card is pending.
            // The face is compared with the card owner's enrolled face against the LowSimilarity
            // threshold rather than Similarity.
            try
            {
                if (_accessPoints.ContainsKey(messageArg.CameraName))
                {
                    var accessPoint = _accessPoints[messageArg.CameraName];

                    var sinceReaderEvent = DateTime.Now - accessPoint.LastReaderEventTime; // Время с момента получения события карты
                    var sinceVerification = DateTime.Now - accessPoint.LastVerificationTime; // Время с момента последней верификации

                    // The face must come at least PreVerificationTimeoutMs after the card, and at
                    // least DisplayIntervalMs + 1000 ms after the last verification, e.g. 4000 ms
                    // for a 3000 ms interval. OnHybridFaceEvent has already checked the upper
                    // bound.
                    if (sinceReaderEvent.TotalMilliseconds >= accessPoint.RecognitionSettings.PreVerificationTimeoutMs && sinceReaderEvent.TotalMilliseconds <= accessPoint.RecognitionSettings.VerificationTimeoutMs &&
                        sinceVerification.TotalMilliseconds >= accessPoint.RecognitionSettings.DisplayIntervalMs + 1000)
                    {
                        _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, $"Recognition event received ( FACE: {messageArg.DetectedFaceId})");

                        using (var db = new DatabaseService())
                        {
                            var faceRecognitionId = await db.SelectFaceRecognitionIdByCardNum(accessPoint.LastIdentificatorEvent.CardNumber);

                            // Верификация

                            if (!string.IsNullOrEmpty(faceRecognitionId))
                            {
                                int similarity = 0;

                                try
                                {
                                    if (_faceRecognition != null)
                                    {
                                        var score = await _faceRecognition.VerifyPerson(faceRecognitionId, messageArg);
                                        similarity = (int)(score * 100);
                                    }
                                }
                                catch (Exception exception)
                                {
                                    _monitoringRecognitionApiComponent?.Monitoring_SendError(exception.Message);
                                    _monitoringRecognitionApiComponent?.Monitoring_SetStatus(MonitoringItemStatus.FAIL);

                                    throw;
                                }


                                if (similarity >= accessPoint.RecognitionSettings.LowSimilarity)
                                {
                                    // LastReaderEventTime is left as it is; further faces in the
                                    // same window are held off by this stamp instead.
                                    accessPoint.LastVerificationTime = DateTime.Now;

                                    _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, $"Verification: OK. Score: {similarity}. Card owner is: {messageArg.PersonName}");

                                    // The card code comes from the pending card event.
                                    await ExecuteDeviceCommands(faceRecognitionId, GetCardCode(accessPoint.LastIdentificatorEvent), accessPoint);

                                    ConfigurationService.GrantingAccessPreSet(accessPoint);
                                }
                                else
                                {
                                    _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, $"Verification: Fail. Score: {similarity}");

                                    DisplayService.Display(DisplayImageType.VerificationFailed,
                                        _displays[accessPoint.RecognitionSettings.TerminalDll], accessPoint,
                                        _vkvUserScreenPicturesFolderName, _accessPointsLocks[accessPoint.Name],
                                        accessPoint.RecognitionSettings.DisplayIntervalMs);
                                }
                            }
                            else
                            {
                                _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Warn, accessPoint.Name, $"Card owner not found by card in local DB. Card number: '{accessPoint.LastIdentificatorEvent.CardNumber}', Card code: '{accessPoint.LastIdentificatorEvent.CardCode}'");

                                DisplayService.Display(DisplayImageType.CardNotFound, _displays[accessPoint.RecognitionSettings.TerminalDll], accessPoint, _vkvUserScreenPicturesFolderName, _accessPointsLocks[accessPoint.Name], accessPoint.RecognitionSettings.DisplayIntervalMs);
                            }
                        }
                    }
                }
                else
                {
                    _logger.Write(LogType.WRN, $"AP: {messageArg.CameraName} not found in configuration dictionary");
                }
            }
            catch (Exception ex)
            {
                _logger.Write(LogType.ERR, $"AP: {messageArg.CameraName} Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Обработка событий поднесения карты в режиме верификации
        /// </summary>
        private void ProcessingVerificationHybridModeISEvent(CardEventArgs cardEvent)
        {
            // Card step of hybrid mode. A card is stored once VerificationTimeoutMs has passed
            // since the previous one, and the user is prompted for a face; cards inside the window
            // are logged and otherwise ignored.
            try
            {
                if (_accessPoints.ContainsKey(cardEvent.AccessPointName))
                {
                    var accessPoint = _accessPoints[cardEvent.AccessPointName];

                    var sinceReaderEvent = DateTime.Now - accessPoint.LastReaderEventTime;

                    _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, $"Card presented to reader. Card code: '{cardEvent.CardCode}', Card number: '{cardEvent.CardNumber}'");

                    // ПРОВЕРКА ТАЙМАУТА РАСПОЗНАВАНИЙ

                    if (sinceReaderEvent.TotalMilliseconds >= accessPoint.RecognitionSettings.VerificationTimeoutMs)
                    {
                        _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, "Waiting for face recognition ...");

                        accessPoint.LastIdentificatorEvent = cardEvent;
                        accessPoint.LastReaderEventTime = DateTime.Now;

                        // The prompt lasts PreVerificationTimeoutMs + VerificationTimeoutMs.
                        DisplayService.Display(DisplayImageType.LookAtTheCamera, _displays[accessPoint.RecognitionSettings.TerminalDll],
                            accessPoint, _vkvUserScreenPicturesFolderName, _accessPointsLocks[accessPoint.Name],
                            accessPoint.RecognitionSettings.PreVerificationTimeoutMs + accessPoint.RecognitionSettings.VerificationTimeoutMs);
                    }
                }
                else
                {
                    _logger.Write(LogType.WRN, $"AP: {cardEvent.AccessPointName} not found in configuration dictionary");
                }
            }
            catch (Exception ex)
            {
                _logger.Write(LogType.ERR, $"AP: {cardEvent.AccessPointName} Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Получение кода карты по данным события карты
        /// </summary>
        private string GetCardCode(CardEventArgs messageArg)
        {
            // Chooses the code that is sent to the ACS. Without a reader code, the number is
            // encoded with the access point's mask, facility, parity and byte settings. With
            // ForwardReceivedCode the reader's code passes through; otherwise the number is
            // encoded anyway. A non-numeric number makes Convert.ToInt64 throw to the caller.
            if (!_accessPoints.ContainsKey(messageArg.AccessPointName))
            {
                _logger.Write(LogType.WRN, $"AP: {messageArg.AccessPointName} not found in configuration dictionary");

                return string.Empty;
            }

            var accessPoint = _accessPoints[messageArg.AccessPointName];

            if (string.IsNullOrEmpty(messageArg.CardCode))
            {
                // Кодируем номер карты

                return CardFormatter.Encode(Convert.ToInt64(messageArg.CardNumber), accessPoint.RecognitionSettings.CardCodeMask, accessPoint.RecognitionSettings.Facility, accessPoint.RecognitionSettings.Parity, accessPoint.RecognitionSettings.VariableLengthCardCode, accessPoint.RecognitionSettings.ReverseCardCodeBytes);
            }
            else if (accessPoint.RecognitionSettings.ForwardReceivedCode)
            {
                return messageArg.CardCode;
            }
            else
            {
                // Кодируем номер карты

                return CardFormatter.Encode(Convert.ToInt64(messageArg.CardNumber), accessPoint.RecognitionSettings.CardCodeMask, accessPoint.RecognitionSettings.Facility, accessPoint.RecognitionSettings.Parity, accessPoint.RecognitionSettings.VariableLengthCardCode, accessPoint.RecognitionSettings.ReverseCardCodeBytes);
            }
        }

        /// <summary>
        /// Выполнение команд с устройством (NetWiegand, VkvReader, Relay)
        /// </summary>
        public async Task ExecuteDeviceCommands(string faceRecognitionId, string cardCode, AccessPoint accessPoint, PersonInfo? person = null)
        {
            // Carries out a granted face pass in three stages: greeting, card code and relay. Each
            // stage checks its own settings, and drawing, sending and switching failures are
            // reported separately so later stages still run. A failed photo fetch, however,
            // rethrows to the outer catch and skips the card code and relay.
            try
            {
                // PERSON INFO

                if (accessPoint.RecognitionSettings.DisplayAccessByFace && !string.IsNullOrEmpty(accessPoint.TerminalIP))
                {
                    // Without ACS feedback the greeting is drawn now. With feedback, the person is
                    // stored on the access point, AccessGrantedType is set to Person, and the wait
                    // is armed so DisplayWelcomeActions draws the greeting once the controller
                    // grants.
                    if (!accessPoint.RecognitionSettings.DisplayAcsAccessResult || !accessPoint.PortsEnable)
                    {
                        if (_screenTemplates != null && _screenTemplates.ContainsKey(accessPoint.Name))
                        {
                            TallerioTemplate template = _screenTemplates[accessPoint.Name];

                            SKBitmap greetingBmp;

                            // A photo is fetched only for dynamic templates and only when an API
                            // object exists; otherwise the static content is used.
                            if (_faceRecognition != null && template.HasDynamicContent())
                            {
                                SKImage personPhoto;
                                try
                                {
                                    personPhoto = await _faceRecognition.GetPersonPhoto(faceRecognitionId);
                                }
                                catch (Exception exception)
                                {
                                    _monitoringRecognitionApiComponent?.Monitoring_SendError(exception.Message);
                                    _monitoringRecognitionApiComponent?.Monitoring_SetStatus(MonitoringItemStatus.FAIL);

                                    throw;
                                }

                                greetingBmp = template.PlaceOnTemplate(personPhoto, person);
                            }
                            else
                            {
                                greetingBmp = template.GetStaticContent();
                            }
                            try
                            {
                                DisplayService.Display(DisplayImageType.PersonInfo,
                                    _displays[accessPoint.RecognitionSettings.TerminalDll],
                                    accessPoint, _vkvUserScreenPicturesFolderName,
                                    _accessPointsLocks[accessPoint.Name],
                                    accessPoint.RecognitionSettings.DisplayIntervalMs, greetingBmp);
                            }
                            catch (Exception e)
                            {
                                var message = $"Failed to display image: {e.Message}";

                                _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, message);

                                SendAccessPointError(_monitoringTerminalsComponents, accessPoint.Name, message);
                            }
                        }
                        else
                        {
                            // Access points without a template get the default Welcome screen.
                            DisplayService.Display(DisplayImageType.Welcome,
                                _displays[accessPoint.RecognitionSettings.TerminalDll],
                                accessPoint, _vkvUserScreenPicturesFolderName,
                                _accessPointsLocks[accessPoint.Name],
                                accessPoint.RecognitionSettings.DisplayIntervalMs);
                        }
                    }
                    else
                    {
                        accessPoint.LastFRid = faceRecognitionId;
                        accessPoint.LastPerson = person;
                        accessPoint.AccessGrantedType = AccessGrantedType.Person;
                        StartAccessGrantedTimer(accessPoint);
                    }
                }

                // ОТПРАВКА КОДА КАРТЫ

                if (accessPoint.RecognitionSettings.UseWiegand 
                    && !string.IsNullOrEmpty(accessPoint.WiegandOutIP)
                    && !string.IsNullOrEmpty(accessPoint.RecognitionSettings.AcsDeviceDll))
                {
                    // Sent only when Wiegand output, an output IP and an ACS assembly are all
                    // configured; an empty cardCode is still sent if those conditions hold.
                    _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, $"Send card code ({cardCode})");

                    // Отправка кода карты
                    try
                    {
                        var wiegandOutNum = accessPoint.WiegandOutNum;
                        // Gateways always send on output 1; other modes use the access point's own
                        // output number.
                        if (accessPoint.RecognitionMode == RecognitionMode.VerificationGateway)
                        {
                            // Для турникетов
                            wiegandOutNum = 1;
                        }

                        // Stored before the send, so the timeout, door and feedback handlers can
                        // report the same code to the notifier even if the send fails.
                        accessPoint.LastSentCardCode = cardCode;

                        var acsDevice = _acsDevices[accessPoint.RecognitionSettings.AcsDeviceDll];
                        if (acsDevice != null)
                        {
                            await acsDevice.SendCardCode(accessPoint.WiegandOutIP, wiegandOutNum, cardCode, accessPoint.Name);
                        }

                        // FaceRecognized is reported once the send call returns; a send exception
                        // skips it.
                        SendNotifierEvent(accessPoint.Name, cardCode, "FaceRecognized");
                    }
                    catch (Exception ex)
                    {
                        var message = $"Failed to send card code: {ex.Message}";

                        _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, message);

                        SendAccessPointError(_monitoringAcsDeviceComponents, accessPoint.Name, message);
                    }
                }

                // ПЕРЕКЛЮЧЕНИЕ РЕЛЕ

                if (accessPoint.RecognitionSettings.UseRelay && !string.IsNullOrEmpty(accessPoint.RelayIP))
                {
                    // Relay switching needs UseRelay and a relay IP, and RelayDelayMs is passed
                    // through to the sender.
                    _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, "Switch relay...");

                    // Переключение реле
                    try
                    {
                        await NetwiegandSender.SwitchRelay(accessPoint.RelayIP, accessPoint.RelayNum, accessPoint.RecognitionSettings.RelayDelayMs, accessPoint.Name);
                    }
                    catch (Exception ex)
                    {
                        var message = $"Failed to switch relay: {ex.Message}";

                        _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Trace, accessPoint.Name, message);

                        SendAccessPointError(_monitoringAcsDeviceComponents, accessPoint.Name, message);
                    }
                }
            }
            catch (Exception e)
            {
                _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Error, accessPoint.Name, $"Failed to execute device commands. Face recognition id: {faceRecognitionId}. Card code: {cardCode}. {e.Message}");

                SendAccessPointError(_monitoringAcsDeviceComponents, accessPoint.Name, $"Device command failed: {e.Message}" );
            }
        }

        /// <summary>
        /// Sends one notifier message per call, with a fresh id (Guid "N" format, 32 hex digits
        /// without hyphens) and the local time. It does nothing without a notifier and reports
        /// failures to the notifier component.
        /// </summary>
        private void SendNotifierEvent(string accessPointName, string cardCode, string eventType)
        {
            try
            {
                if (_notifier != null)
                {
                    var notifierEvent = new NotifierEvent
                    {
                        EventId = Guid.NewGuid().ToString("N"),
                        EventTime = DateTime.Now,
                        AccessPoint = accessPointName,
                        CardCode = cardCode,
                        EventType = eventType
                    };

                    _notifier.SendMessage(notifierEvent);
                }
            }
            catch (Exception e)
            {
                _loggerAccessPoint.LogAccessPoint(NLog.LogLevel.Error, accessPointName, $"Failed to send notifier event: {e.Message}");

                _monitoringNotifierServerComponent?.Monitoring_SendError($"Failed to send notifier event: {e.Message}");
                _monitoringNotifierServerComponent?.Monitoring_SetStatus(MonitoringItemStatus.FAIL);
            }
        }

        #endregion

        /// <summary>
        /// Stops the recognition source and the card receiver first, then display monitoring, both
        /// timers and the external terminal listener; the monitoring provider and the notifier are
        /// not stopped here. Errors are logged and reported but not rethrown.
        /// </summary>
        public async Task StopAsync(CancellationToken cancellationToken)
        {
            try
            {
                _logger.Write(LogType.INF, "Service stopping...");

                _recognitionEvents?.Stop();

                _netWiegandEventsReceiver?.Stop();

                _displayMonitoring?.Stop();

                _monitorTimer?.Stop();
                _licenseTimer?.Stop();

                _lunaAceTerminalListener?.Stop();

                _logger.Write(LogType.INF, "Service stopped successfully");
            }
            catch (Exception ex)
            {
                _logger.Write(LogType.ERR, "Error while stopping service", ex);

                _monitoringComponent?.Monitoring_SendError("Error while stopping service: " + ex.Message);
                _monitoringComponent?.Monitoring_SetStatus(MonitoringItemStatus.FAIL);
            }

            await Task.CompletedTask;
        }
    }

    #endregion
}
