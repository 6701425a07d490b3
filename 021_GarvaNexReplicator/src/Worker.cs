/*
 * Runs as a hosted background service that copies person records from a data-provider assembly
 * into a face-recognition assembly. It keeps a local relation table that maps each provider person
 * id to its face-recognition id. StartAsync reads settings, migrates the database, starts
 * monitoring, loads both assemblies by reflection from configured names, and then launches two
 * loops that share one linked cancellation token. The Update loop pulls either every person id
 * (when the relation table is empty) or the changes since a stored checkpoint, and passes them
 * through ProcessChanges and ProcessChangeAsync. It can also run integrity passes that delete
 * orphans on both sides. CheckConnection re-reads the license every ten seconds and writes the
 * shared _isLicenseOk flag that gates all replication work.
 */
using Microsoft.Extensions.Hosting;
using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Models;
using GarvaNex.Common.Models.Database;
using GarvaNex.Common.Services;
using Logger = GarvaNex.Common.Services.Logger;
using System.Reflection;
using iMon.Provider;
using iMon.Provider.Common;
using iMon.Provider.Models;
using SkiaSharp;

namespace GarvaNex.Replicator
{
    /// <summary>
    /// Service worker
    /// </summary>
    public class Worker : IHostedService
    {
        /// <summary>
        /// Logger
        /// </summary>
        private readonly Logger _logger;

        /// <summary>
        /// Cancellation token
        /// </summary>
        private readonly CancellationTokenSource _cancellation;

        /// <summary>
        /// Cancellation token
        /// </summary>
        public CancellationTokenSource CancellationTokenSource;

        /// <summary>
        /// Connection check task
        /// </summary>
        public Task ConnectionCheckTask;

        /// <summary>
        /// Update task
        /// </summary>
        public Task UpdateTask;

        /// <summary>
        /// Initial update flag
        /// </summary>
        private bool _needInitialSync;

        /// <summary>
        /// Monitoring provider
        /// </summary>
        private MonitoringProvider _monitoringProvider;

        /// <summary>
        /// Monitoring component
        /// </summary>
        private IMonitoringComponent _monitoringComponent;

        /// <summary>
        /// Monitoring component
        /// </summary>
        private IMonitoringComponent _monitoringDataProviderComponent;

        /// <summary>
        /// Monitoring component
        /// </summary>
        private IMonitoringComponent _monitoringFaceRecognitionComponent;

        /// <summary>
        /// Face recognition monitoring component name
        /// </summary>
        private const string _monitoringFaceRecognitionName = "Recognition";

        /// <summary>
        /// Data provider monitoring component name
        /// </summary>
        private const string _monitoringDataProviderName = "Data Provider";

        /// <summary>
        /// License module name
        /// </summary>
        private const string _monitoringLicenseName = "License";

        /// <summary>
        /// Data provider
        /// </summary>
        private IDataProvider _dataProvider;

        /// <summary>
        /// Face recognition service
        /// </summary>
        private IFaceRecognition _faceRecognition;

        /// <summary>
        /// Cards only flag
        /// </summary>
        private bool _replicateWithCardsOnly;

        /// <summary>
        /// Require face photo flag
        /// </summary>
        private bool _requirePhoto;

        /// <summary>
        /// Monitor Provider host address
        /// </summary>
        private string _monitorProviderHostAddress;
        
        /// <summary>
        /// License info
        /// </summary>
        public LicenseManager License;

        /// <summary>
        /// License module name
        /// </summary>
        private readonly string _licenseModuleName;

        /// <summary>
        /// License loaded and valid flag
        /// </summary>
        private bool _isLicenseOk;

        /// <summary>
        /// AscX update interval in seconds
        /// </summary>
        private int _updateInterval;

        /// <summary>
        /// Sync before will be removed records from FR
        /// </summary>
        private bool _checkIntegrity;

        /// <summary>
        /// Data Provider Full Name
        /// </summary>
        private string _dataProviderName;

        /// <summary>
        /// Face Recognition Full Name
        /// </summary>
        private string _faceRecognitionName;

        /// <summary>
        /// Service instance
        /// </summary>
        /// <param name="logger">Logger</param>
        public Worker(Logger logger)
        {
            _logger = logger;

            // The worker owns this source: StopAsync cancels it, the monitoring provider is
            // started on its token, and both loops see it through the linked source built in
            // StartAsync.
            _cancellation = new CancellationTokenSource();

            _monitorProviderHostAddress = string.Empty;

            License = new LicenseManager();

            // Module name passed to every license check, both at startup and in each
            // connection-check cycle.
            _licenseModuleName = "HtBioMainFeature";

            // The names start empty, so the monitoring properties set in StartAsync are skipped
            // when these settings fail to load.
            _dataProviderName = string.Empty;
            _faceRecognitionName = string.Empty;
        }

        /// <summary>
        /// Service start
        /// </summary>
        public async Task StartAsync(CancellationToken cancellationToken)
        {
            // Logger for unhandled exceptions
            AppDomain.CurrentDomain.UnhandledException += (s, ex) =>
            {
                // Registered first, so any unhandled exception the process raises afterwards is
                // written to the log together with its sender.
                _logger.Write(LogType.Error, $"Sender:{s}. Exception:{ex.ExceptionObject}", null, true);
            };

            //Service version
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            // The null-conditional access prints empty parts instead of throwing when the assembly
            // carries no version.
            _logger.Write(LogType.Info, $"Service 'GarvaNex.Replicator' startup (v{version?.Major}.{version?.Minor}.{version?.Build})...", null, true);

            // First license reading; it alone decides whether Update replicates until the first
            // CheckConnection cycle overwrites it.
            _isLicenseOk = LicenseManager.GetLicenseInfo(_licenseModuleName).IsOk;

            // Load config
            _logger.Write(LogType.Debug, "Load settings...", null, true);
            // A failing key is only logged and startup continues: keys read before it keep their
            // loaded values, and the rest keep their constructor or default values (empty strings,
            // false, 0).
            try
            {
                // One value serves two purposes: the pause between Update cycles and the lag of
                // each cycle's upper time bound.
                _updateInterval = Configuration.GetIntValue("UpdateInterval");
                _checkIntegrity = Configuration.GetBoolValue("CheckIntegrity");
                _dataProviderName = Configuration.GetValue("DataProvider");
                _faceRecognitionName = Configuration.GetValue("FaceRecognition");
                _replicateWithCardsOnly = Configuration.GetBoolValue("ReplicateWithCardsOnly");
                _requirePhoto = Configuration.GetBoolValue("RequirePhoto");
                _monitorProviderHostAddress = Configuration.GetValue("MonitorProviderHostAddress");
            }
            catch (Exception ex)
            {
                _logger.Write(LogType.Error, "Load settings error.", ex, true);
            }

            // Any failure from migration, assembly loading or task setup lands in the catch at the
            // end, which reports it and leaves both loops unstarted.
            try
            {
                // Database initialization
                await InitDatabase();

                using var db = new DatabaseService();
                // An empty relation table means nothing has been replicated yet, so the first
                // Update cycle does a full sync of every provider id instead of reading changes
                // since a checkpoint.
                _needInitialSync = !db.HasRecords();

                // Monitoring starts after migration but before assembly loading, so a load failure
                // can still be reported through the components. If migration throws, the
                // components stay null and the ?. calls in the catch do nothing.
                InitMonitorProvider();

                // Get DataProvider
                IDataProvider? dataProvider =
                    Activator.CreateInstance(
                        AssembliesService
                            .LoadAssembly(_dataProviderName)
                            .GetTypes()
                            .First(t => t.GetInterfaces().Contains(typeof(IDataProvider))))
                        as IDataProvider;

                // First throws when no type in the loaded assembly implements IDataProvider, which
                // ends startup in the catch. A null here leaves _dataProvider unset, and the loops
                // then treat the provider as absent.
                if (dataProvider != null)
                {
                    _dataProvider = dataProvider;
                    // If this call throws, startup ends in the catch before the face-recognition
                    // assembly is loaded.
                    _dataProvider.GetChanges(DateTime.Now.AddDays(-1), DateTime.Now);
                }

                // Get FaceRecognition
                IFaceRecognition? faceRecognition =
                    Activator.CreateInstance(
                        AssembliesService
                            .LoadAssembly(_faceRecognitionName)
                            .GetTypes()
                            .First(t => t.GetInterfaces().Contains(typeof(IFaceRecognition))))
                        as IFaceRecognition;

                // Same reflection lookup as for the data provider; without a result
                // _faceRecognition stays null, and CheckConnection reports the recognition
                // component as Unknown.
                if (faceRecognition != null)
                {
                    _faceRecognition = faceRecognition;
                }

                // Both child components start as Down; CheckConnection and Update move them to Run
                // once the loaded services answer.
                _monitoringDataProviderComponent?.Monitoring_SetStatus(MonitoringItemStatus.Down, true);
                _monitoringFaceRecognitionComponent?.Monitoring_SetStatus(MonitoringItemStatus.Down, true);

                // The configured assembly names are published on the root component under the same
                // keys used as the child component names.
                if (!string.IsNullOrEmpty(_faceRecognitionName) && _monitoringComponent != null)
                {
                    _monitoringComponent.MonitoringProps[_monitoringFaceRecognitionName] = _faceRecognitionName;
                }

                if (!string.IsNullOrEmpty(_dataProviderName) && _monitoringComponent != null)
                {
                    _monitoringComponent.MonitoringProps[_monitoringDataProviderName] = _dataProviderName;
                }

                _monitoringComponent?.Monitoring_SetStatus(MonitoringItemStatus.Run, false);

                // Linked to the worker's own token too, so StopAsync also ends the connection check.
                CancellationTokenSource cts =
                    CancellationTokenSource.CreateLinkedTokenSource(
                        cancellationToken, _cancellation.Token);

                // Stored in the public field; both loops below get its token, which is cancelled
                // by either the host's start token or StopAsync.
                CancellationTokenSource = cts;

                // Start UpdateTask for delayed sync
                _ = Task.Run(() => Update(cts.Token), cancellationToken);
                // Both loops are fire-and-forget, so StartAsync returns without awaiting them. The
                // start token given to Task.Run only stops them from being scheduled if it is
                // already cancelled.
                _ = Task.Run(() => CheckConnection(cts.Token), cancellationToken);
            }
            catch (Exception ex)
            {
                // The exception is not rethrown: the host keeps running with the root component in
                // Error and no replication loops.
                var message = $"Failed to start service: {ex.Message}";
                _logger.Write(LogType.Error, message, ex, true);
                _monitoringComponent?.Monitoring_SendError(message);
                _monitoringComponent?.Monitoring_SetStatus(MonitoringItemStatus.Error, true);
            }
        }

        /// <summary>
        /// Database initialization
        /// </summary>
        /// <exception cref="Exception"></exception>
        private async Task InitDatabase()
        {
            try
            {
                using var db = new DatabaseService();
                // Migration uses its own short-lived DatabaseService, which is disposed before
                // StartAsync opens another one to look for records.
                await db.MigrateAsync();
                _logger.Write(LogType.Info, "Database migration completed successful.", null, true);
            }
            catch (Exception ex)
            {
                _logger.Write(LogType.Error, "Database migration failed", ex, true);
                // Rethrown after logging so StartAsync's catch stops startup before the relation
                // table is read from an unmigrated schema.
                throw;
            }
        }

        /// <summary>
        /// Check connection task
        /// </summary>
        private async Task CheckConnection(CancellationToken cancellationToken)
        {
            // The delay at the bottom is outside the try, so a cancellation during the wait throws
            // and ends the loop instead of being logged as a connection error.
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // The whole check runs as one body, so an exception from the license, the
                    // services or monitoring reaches the outer catch and the loop carries on.
                    await Task.Run(async () =>
                    {
                        // The license is re-read every cycle, and the result overwrites the flag
                        // that Update checks before each pass. A failing license therefore pauses
                        // replication, and a restored one resumes it.
                        var license = LicenseManager.GetLicenseInfo(_licenseModuleName);

                        // License verification
                        _isLicenseOk = license.IsOk;
                        
                        // The flag is set even without a root component, but status, properties
                        // and the service probes run only when one exists.
                        if (_monitoringComponent != null)
                        {
                            _monitoringComponent.MonitoringProps[_monitoringLicenseName] = _isLicenseOk ? "OK" : "Fail";
                            // A valid license puts the root in Run, an invalid one in Error.
                            _monitoringComponent.Monitoring_SetStatus(_isLicenseOk ? MonitoringItemStatus.Run : MonitoringItemStatus.Error, true);

                            if (!_isLicenseOk)
                            {
                                _monitoringComponent.Monitoring_SendError("License verification error! Module: " + _licenseModuleName + ". " + license.ErrorMessage);
                                _logger.Write(LogType.Error, "License verification error! Module: " + _licenseModuleName + ". " + license.ErrorMessage, null, true);
                            }
                            else
                            {
                                // Check connection to Face recognition
                                if (_faceRecognition != null)
                                {
                                    try
                                    {
                                        // The person count doubles as a connection probe. Success
                                        // marks the recognition component Run, while a thrown
                                        // exception is only reported as an error and leaves the
                                        // status as it is.
                                        var count = (await _faceRecognition.GetPersonsCount()).ToString();
                                        // The property is written only when the count text
                                        // changes; for example, a stored "120" followed by a new
                                        // "120" leaves it untouched.
                                        if (!_monitoringComponent.MonitoringProps.ContainsKey("Persons") || _monitoringComponent.MonitoringProps["Persons"] != count)
                                        {
                                            _monitoringComponent.MonitoringProps["Persons"] = count;
                                        }

                                        _monitoringFaceRecognitionComponent?.Monitoring_SetStatus(MonitoringItemStatus.Run, true);
                                    }
                                    catch (Exception ex)
                                    {
                                        _monitoringFaceRecognitionComponent?.Monitoring_SendError(ex.Message);
                                    }
                                }
                                else
                                {
                                    // Unknown when no face-recognition service was loaded.
                                    _monitoringFaceRecognitionComponent?.Monitoring_SetStatus(MonitoringItemStatus.Unknown, true);
                                }

                                // Check connection to Data provider
                                _monitoringDataProviderComponent?.Monitoring_SetStatus(_dataProvider != null
                                    ? MonitoringItemStatus.Run
                                    : MonitoringItemStatus.Unknown, true);
                            }
                        }
                    }, cancellationToken);
                }
                catch (Exception ex)
                {
                    _logger.Write(LogType.Error, "Connection check error", ex, true);
                    _monitoringComponent?.Monitoring_SendError("Connection check error. " + ex.Message);
                }

                // Ten-second pause between checks, observing the linked token.
                await Task.Delay(TimeSpan.FromSeconds(10), cancellationToken);
            }
        }

        /// <summary>
        /// Activate MonitorProvider
        /// </summary>
        private void InitMonitorProvider()
        {
            // The host address is empty when settings failed to load.
            var providerSettings = new iMonProviderSettings
            {
                // Set MonitorProvider HostAddress
                ServiceHostAddress = _monitorProviderHostAddress,
            };

            // Init monitorProvider
            _monitoringProvider = new MonitoringProvider(providerSettings);
            // Add monitor device (root)
            _monitoringComponent = _monitoringProvider.AddMonitoringComponent(null, null, "", "", false);
            // The root component has an empty name. The two children are registered under it with
            // the constant names, which also key the root's assembly-name properties.
            _monitoringDataProviderComponent = _monitoringProvider?.AddMonitoringComponent(null, _monitoringComponent, _monitoringDataProviderName, "", false);
            _monitoringFaceRecognitionComponent = _monitoringProvider?.AddMonitoringComponent(null, _monitoringComponent, _monitoringFaceRecognitionName, "", false);
            // Start monitoringProvider 
            _monitoringProvider?.Start(_cancellation.Token);
        }

        /// <summary>
        /// Task data update
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        private async Task Update(CancellationToken cancellationToken)
        {
            // The loop condition reads the worker's own source, while the delay below uses the
            // linked token. After StopAsync either one ends the loop, the delay by throwing
            // OperationCanceledException.
            while (!_cancellation.IsCancellationRequested)
            {
                // While the license flag is false, a cycle only waits for the next interval.
                if (_isLicenseOk)
                {
                    _logger.Write(LogType.Debug, "Start of updating", null, true);
                    // The window end lags now by one interval. With UpdateInterval 60 and a cycle
                    // at 12:00:00, the window ends at 11:59:00; for a full sync this value is also
                    // the checkpoint saved at the end.
                    var currentDate = DateTime.Now.AddSeconds(-_updateInterval);
                    List<ChangeInfo> changes = new List<ChangeInfo>();

                    try
                    {
                        // Get changes
                        if (_needInitialSync)
                        {
                            _logger.Write(LogType.Debug, "Initial synchronization", null, true);

                            try
                            {
                                // Every id gets the same LastChanged (the window end), and the
                                // cards-only flag goes to the provider so it can narrow the list;
                                // with no provider the list is empty.
                                changes = _dataProvider?.GetAllPersonIds(_replicateWithCardsOnly)
                                    .Select(item => new ChangeInfo { personId = item, LastChanged = currentDate })
                                    .ToList() ?? new List<ChangeInfo>();
                                _monitoringDataProviderComponent?.Monitoring_SetStatus(MonitoringItemStatus.Run, true);
                            }
                            catch (Exception ex)
                            {
                                _monitoringDataProviderComponent?.Monitoring_SendError(ex.Message);
                                // Provider errors are reported on the data-provider component and
                                // rethrown, so the outer catch ends this cycle before anything is
                                // processed.
                                throw;
                            }
                        }
                        else
                        {
                            try
                            {
                                // Get last update time from database 
                                using var db = new DatabaseService();
                                // The checkpoint is the LastChanged of the last processed change,
                                // or the window end of the last completed full sync.
                                var lastUpdateTime = await db.GetLastUpdateTime();
                                // Sorted by ascending LastChanged because each processed change
                                // writes its own time as the checkpoint. Time order keeps the
                                // checkpoint moving forward, so a cut-short cycle resumes after
                                // the last change it finished.
                                changes = _dataProvider?.GetChanges(lastUpdateTime, currentDate).OrderBy(c => c.LastChanged).ToList() ?? new List<ChangeInfo>();

                                _monitoringDataProviderComponent?.Monitoring_SetStatus(MonitoringItemStatus.Run, true);
                            }
                            catch (Exception ex)
                            {
                                _monitoringDataProviderComponent?.Monitoring_SendError(ex.Message);
                                throw;
                            }
                        }

                        _logger.Write(LogType.Debug, $"Changes to process: {changes.Count}", null, true);
                        // A full sync moves no checkpoint while it runs; the flag is cleared and the
                        // checkpoint set only once every id was processed, so a failed or stopped
                        // one is repeated whole on the next cycle.
                        await ProcessChanges(changes, !_needInitialSync);
                        // ProcessChanges removes items from the list it is given, so zero here
                        // means it ran to the end; a cancelled run leaves items behind and keeps
                        // the flag set. An empty provider list also clears it.
                        if (_needInitialSync && changes.Count == 0)
                        {
                            _needInitialSync = false;
                            using var db = new DatabaseService();
                            await db.SetLastUpdateTime(currentDate);
                        }

                        // These passes follow the sync in every cycle. The first removes persons
                        // gone from the provider, and the second removes recognition records
                        // without a relation, reading the table after the first has pruned it.
                        if (_checkIntegrity)
                        {
                            _logger.Write(LogType.Debug, "Check ACS integrity", null, true);
                            
                            List<ChangeInfo>? changesForDelete = null;
                            try
                            {
                                changesForDelete = await GetChangesForDeletedRecords();
                                _monitoringDataProviderComponent?.Monitoring_SetStatus(MonitoringItemStatus.Run, true);
                            }
                            catch (Exception ex)
                            {
                                _monitoringDataProviderComponent?.Monitoring_SendError(ex.Message);
                                throw;
                            }
                            
                            // changesForDelete cannot be null here, because a failure in the call
                            // above is rethrown.
                            if (changesForDelete.Count > 0)
                            {
                                _logger.Write(LogType.Debug, $"Items to delete: {changesForDelete.Count}", null, true);
                                // Passed false so these generated changes, stamped with the
                                // current time, do not move the checkpoint.
                                await ProcessChanges(changesForDelete, false);
                            }

                            _logger.Write(LogType.Debug, "Check FR integrity", null, true);
                            try
                            {
                                // Failures in this pass are reported on the data-provider
                                // component, like those of the previous pass.
                                await CheckFaceRecognitionIntegrity();
                                _monitoringDataProviderComponent?.Monitoring_SetStatus(MonitoringItemStatus.Run, true);
                            }
                            catch (Exception ex)
                            {
                                _monitoringDataProviderComponent?.Monitoring_SendError(ex.Message);
                                throw;
                            }
                        }

                        // Reached only when every step succeeded; after a failure the catch runs
                        // and this call is skipped.
                        _monitoringComponent?.Monitoring_SetStatus(MonitoringItemStatus.Run, false);
                    }
                    catch (Exception ex)
                    {
                        // A failure ends only this cycle. The loop waits one interval and tries
                        // again, with the checkpoint still at the last change that finished.
                        _logger.Write(LogType.Error, "Replication failed. " + ex.Message, ex, true);
                        _monitoringComponent?.Monitoring_SendError(ex.Message);
                    }
                    
                    _logger.Write(LogType.Debug, "End of updating\n", null, true);
                }

                // The same interval that set the window lag; the wait ends early on cancellation.
                await Task.Delay(TimeSpan.FromSeconds(_updateInterval), cancellationToken);
            }
        }

        /// <summary>
        /// Process changes
        /// </summary>
        /// <param name="changes">Data changes</param>
        /// <param name="updateLastUpdateTime">Update last update time after each change</param>
        private async Task ProcessChanges(List<ChangeInfo> changes, bool updateLastUpdateTime = true)
        {
            var total = 0;

            // Without a root component nothing is processed, and a non-empty list is left as it
            // was.
            if (_monitoringComponent == null) return;

            _monitoringComponent.MonitoringProps["Replication Status"] = "Synchronization";
            _monitoringComponent.MonitoringProps["Replication Progress"] = $"0/{changes.Count}";
            _monitoringComponent.UpdateMonitoring(true);
            // Items are taken off the front one at a time, so the caller's list shrinks as work is
            // done; Update relies on this to tell a complete run from an interrupted one.
            while (changes.Count > 0)
            {
                // Cancellation is checked only between items, so the item in progress always
                // finishes.
                if (_cancellation.IsCancellationRequested)
                    break;

                // Batch size is one, so each change gets its own DatabaseService and its own
                // checkpoint write.
                var batch = changes.Take(1).ToList();
                changes.RemoveRange(0, batch.Count);

                using var db = new DatabaseService();

                await ProcessChangeAsync(db, batch, updateLastUpdateTime);

                total += batch.Count;

                // The denominator is remaining plus done, which equals the original count; with 3
                // changes, the first finished item shows 1/3.
                _monitoringComponent.MonitoringProps["Replication Progress"] = $"{total}/{changes.Count + total}";
                _logger.Write(LogType.Debug, $"Iteration: {total}", null, true);

                // After progress is published, a full garbage collection is forced every 5000
                // items (at totals 5000, 10000 and so on).
                _monitoringComponent.UpdateMonitoring(true);

                // Collect garbage
                if (total % 5000 == 0)
                    GC.Collect();
                // Timestamp of the most recently finished item, in day.month.year form.
                _monitoringComponent.MonitoringProps["Last Replication"] = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");
            }

            // Reset to idle values after the list is drained or the loop is cancelled.
            _monitoringComponent.MonitoringProps["Replication Status"] = "Wait";
            _monitoringComponent.MonitoringProps["Replication Progress"] = "0/0";

            _monitoringComponent.UpdateMonitoring(true);
        }

        /// <summary>
        /// Process change
        /// </summary>
        /// <param name="batch">Batch</param>
        /// <param name="db">DatabaseService</param>
        private async Task ProcessChangeAsync(DatabaseService db, List<ChangeInfo>? batch, bool updateLastUpdateTime)
        {
            // A cancellation skips the whole batch, so no relation or checkpoint is written for
            // it.
            if (_cancellation.IsCancellationRequested || batch == null) return;

            // Relation changes are collected first and written only after every change in the
            // batch has been handled.
            var removeRelations = new List<string>();
            var updateRelations = new List<PersonRelation>();

            foreach (var change in batch)
            {
                // Stays null unless the photo is fetched inside the condition below.
                SKImage? photo = null;

                // Get FaceRecognition id from Database relation
                var faceId = await db.SelectFaceRecognitionIdByDataProviderId(change.personId);

                // Get person info
                var person = _dataProvider?.GetPersonInfo(change.personId);

                //If person doesn't exist (null, or no AcsPersonId as OnGuard and Parsec return for a missing row)
                //or when replication with CardsOnly or without photo - delete him from Face service
                //(the photo is loaded whether or not it is required)
                if (person == null || string.IsNullOrEmpty(person.AcsPersonId) || (_replicateWithCardsOnly && String.IsNullOrEmpty(person.CardNumber)) || ((photo = _dataProvider?.GetPersonPhoto(change.personId)) == null && _requirePhoto))
                {
                    // The || chain short-circuits, so the photo is fetched only for a person who
                    // exists, has an AcsPersonId and passes the card rule. A person without a
                    // stored relation was never copied, so it is only logged as skipped.
                    if (!string.IsNullOrEmpty(faceId))
                    {
                        _logger.Write(LogType.Debug, "Delete Person. " + change.personId, null, true);

                        // Delete person
                        try
                        {
                            // A throw is reported on the recognition component and rethrown, which
                            // abandons the rest of the batch before any relation or checkpoint is
                            // written.
                            _faceRecognition?.DeletePerson(faceId);
                        }
                        catch(Exception ex)
                        {
                            _monitoringFaceRecognitionComponent?.Monitoring_SendError(ex.Message);
                            throw;
                        }

                        // Mark as deleted
                        removeRelations.Add(change.personId);
                    }
                    else
                    {
                        _logger.Write(LogType.Debug, "Skip Person. " + change.personId, null, true);
                    }
                    // Moves to the next change; the create/update path is not reached.
                    continue;
                }

                //Create photo and person
                _logger.Write(LogType.Debug, "Create/Update person.", null, true);
                try
                {
                    // Create is chosen when there is no stored id, or when UpdatePerson on the
                    // stored id returns false; the relation then takes the new id. When
                    // UpdatePerson returns true, the else branch keeps the stored id.
                    if (_faceRecognition != null && (string.IsNullOrEmpty(faceId) || !await _faceRecognition.UpdatePerson(faceId, person, photo)))
                    {
                        // Copy person
                        var recognitionId = await _faceRecognition.CreatePerson(person, photo);
                        // An empty id from CreatePerson adds no relation, so the person still has
                        // no stored id and its next change takes the create path again.
                        if (!string.IsNullOrEmpty(recognitionId))
                        {
                            // Add as relation
                            updateRelations.Add(new PersonRelation { FaceRecognitionId = recognitionId, DataProviderId = change.personId, CardNum = person.CardNumber });
                        }
                    }
                    else if (!string.IsNullOrEmpty(faceId) || person != null)
                    {
                        // The stored face id stays as it is while the card number is refreshed.
                        updateRelations.Add(new PersonRelation { FaceRecognitionId = faceId, DataProviderId = change.personId, CardNum = person.CardNumber });
                    }
                }
                catch (Exception ex)
                {
                    _monitoringFaceRecognitionComponent?.Monitoring_SendError(ex.Message);
                    // Rethrown like a delete failure, so the batch's relations and checkpoint are
                    // not saved.
                    throw;
                }

                // The photo is released once the person has been sent to the recognition service.
                photo?.Dispose();
                photo = null;
            }

            // Remove relations
            await db.RemoveRelations(removeRelations);

            // Update database
            await db.UpdateRelations(updateRelations);

            // With batch size one, the checkpoint is this change's LastChanged, written after its
            // relation rows are saved, so a change counts as done only once those rows exist.
            if (updateLastUpdateTime)
            {
                // Set last update time
                var lastChange = batch.LastOrDefault();
                if (lastChange != null)
                {
                    await db.SetLastUpdateTime(lastChange.LastChanged);
                }
            }

        }

        /// <summary>
        /// Remove records in FR_SERVICE that don't exist in DATA_PROVIDER
        /// </summary>
        private async Task CheckFaceRecognitionIntegrity()
        {
            // Nothing is deleted when there is no root component.
            if (_monitoringComponent == null) return;

            var faceRecognitionPersonIds = await GetFaceRecognitionPersonIdsForDelete();
            // The counter starts at 1, so progress reads 1/N for the first id.
            var total = 1;

            _monitoringComponent.MonitoringProps["Replication Status"] = "Synchronization";
            _monitoringComponent.MonitoringProps["Replication Progress"] = "0/0";

            if (faceRecognitionPersonIds.Count > 0)
            {
                _logger.Write(LogType.Debug, $"Items to delete from FR: {faceRecognitionPersonIds.Count}", null, true);

                // Each id is a recognition-side id with no relation row and is passed straight to
                // DeletePerson.
                foreach (var acsId in faceRecognitionPersonIds)
                {
                    _logger.Write(LogType.Debug, $"Iteration: {total}. Process acs_id={acsId}", null, true);

                    // Delete person
                    _monitoringComponent.MonitoringProps["Replication Progress"] = $"{total}/{faceRecognitionPersonIds.Count}";
                    _faceRecognition?.DeletePerson(acsId);
                    total++;
                }
            }

            // Progress is reset to idle values whether or not anything was deleted.
            _monitoringComponent.MonitoringProps["Replication Status"] = "Wait";
            _monitoringComponent.MonitoringProps["Replication Progress"] = "0/0";
        }

        /// <summary>
        /// Check records in FR_SERVICE that don't exist in DATA_PROVIDER
        /// </summary>
        private async Task<List<string>> GetFaceRecognitionPersonIdsForDelete()
        {
            // Returns the set difference of ids held by the recognition service but absent from
            // the relation table; for example, service a, b, c minus table a, c gives b.
            // Duplicates collapse, and without a recognition service the list is empty.
            using var db = new DatabaseService();

            //Get list of Face Recognition Ids from DATA_PROVIDER -> DATA_PROVIDER -> FACE_RECOGNITION
            var internalFrIds = await db.GetFaceRecognitionIds();

            //Get list of Face Recognition Ids from FACE_RECOGNITION
            var existingFrIds = await (_faceRecognition?.GetAllPersonIds() ?? Task.FromResult(new List<string>()));

            //Get differences
            return existingFrIds.Except(internalFrIds).ToList();
        }

        /// <summary>
        /// Get deleted records ids
        /// </summary>
        /// <returns></returns>
        private async Task<List<ChangeInfo>> GetChangesForDeletedRecords()
        {
            // Ids in the relation table that the provider no longer lists become changes stamped
            // with the current time. ProcessChangeAsync deletes those that fail its rules, while
            // one still present at the provider goes through the normal create/update rules.
            using var db = new DatabaseService();

            //Get list of DataProvider Ids from DATA_PROVIDER -> DATA_PROVIDER -> FACE_RECOGNITION
            var internalDataProviderIds = await db.GetDataProviderIds();

            //Get list of data provider Ids from DATA_PROVIDER
            var existingDataProviderIds = _dataProvider?.GetAllPersonIds(_replicateWithCardsOnly) ?? new List<string>();

            //Get differences
            var deletedIds = internalDataProviderIds.Except(existingDataProviderIds).ToList();

            //Return list of ChangeInfo
            return deletedIds.Select(item => new ChangeInfo { personId = item, LastChanged = DateTime.Now }).ToList();
        }

        /// <summary>
        /// Service stop
        /// </summary>
        public async Task StopAsync(CancellationToken cancellationToken)
        {
            _logger.Write(LogType.Info, "Stop service... ", null, true);

            try
            {
                // Cancelling the worker's source reaches both loops through the linked token and
                // the monitoring provider started with it; ProcessChanges also stops before its
                // next item.
                _cancellation.Cancel();
                _monitoringProvider?.Stop();
            }
            catch (Exception ex)
            {
                _logger.Write(LogType.Error, "While stopping service: " + ex.Message, ex, true);
            }

            // Returns without waiting for the loops to finish.
            await Task.CompletedTask;
        }
    }
}
