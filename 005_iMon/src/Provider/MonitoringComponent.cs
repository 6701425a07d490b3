/*
 * Registers an object with the MonitoringProvider singleton and reports that object's state
 * through it. At construction it takes the name, global name, parent name and folder from the
 * MonitoringClassAttribute on the object's type. It then reflects over the object's public
 * properties and fields: members marked with MonitoringPropertyAttribute become string properties,
 * a member marked with MonitoringNameAttribute supplies the display name, and members typed as
 * MonitoringComponent are adopted as children and registered too. The setters and UpdateMonitoring
 * change local state and then pass the component to the provider with a send flag. Autosend runs a
 * background loop that calls UpdateMonitoring after each interval until its token is cancelled.
 */
using iMon.Provider.Common;
using iMon.Provider.Common.Attributes;
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace iMon.Provider
{
    public class MonitoringComponent : IMonitoringComponent
    {
        private MonitoringProvider _monitoringProvider;
        private IMonitoringComponent _monitoringParent;
        private Dictionary<string, string> _monitoringProps = new Dictionary<string, string>();

        /// <summary>
        /// Starts as Unavailable. The object-taking constructor may replace it with defaultStatus,
        /// and Init sets it to null when the monitored object is null.
        /// </summary>
        private MonitoringItemStatus? _monitoringStatus = MonitoringItemStatus.Unavailable;
        /// <summary>
        /// True only when the name fell back to the type name. A parent that holds this component
        /// may then rename it after its member, and an explicit display name or a non-empty
        /// MonitoringNameAttribute value clears the flag.
        /// </summary>
        private bool _displayNameIsDefault;
        private string _globalName = string.Empty;
        private string _name = string.Empty;
        private string _parentGlobalName = string.Empty;
        private string _monitoringFolder = string.Empty;
        private Guid _componentGuid;
        /// <summary>
        /// Backs only the interval-only MonitoringStartAutosend overload and is replaced on each
        /// start; loops started with a caller's token are not tied to it.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSrc;

        /// <summary>
        /// The object that reflection reads: the component itself when the parameterless
        /// constructor is used, otherwise the object passed in.
        /// </summary>
        private object _objUnderMonitor;
        public Guid Id => _componentGuid;

        /// <summary>
        /// The component monitors itself, so a subclass's own attributed members are read. Init
        /// runs inside base construction, before any derived constructor body, so members assigned
        /// only in a derived constructor body are still unset at this first read.
        /// </summary>
        public MonitoringComponent() => Init(this);

        /// <summary>
        /// The name and globalName arguments are stored before Init. A MonitoringClassAttribute on
        /// the object's type replaces them both, and a MonitoringNameAttribute member replaces the
        /// name.
        /// </summary>
        public MonitoringComponent(object obj, string name = "", string globalName = "", MonitoringItemStatus? defaultStatus = null)
        {
            _name = name;
            _globalName = globalName;
            if (defaultStatus.HasValue)
                _monitoringStatus = defaultStatus;
            Init(obj);
        }

        /// <summary>
        /// Each instance gets a fresh Guid as its Id. When obj is null, the status becomes null, no
        /// metadata is read and nothing is registered here; the component first reaches the
        /// provider through a setter or UpdateMonitoring.
        /// </summary>
        private void Init(object obj)
        {
            _objUnderMonitor = obj;
            _componentGuid = Guid.NewGuid();
            _monitoringProvider = MonitoringProvider.Instance;
            if (obj != null)
            {
                UpdateMonitoringMeta();
                return;
            }
            else
                _monitoringStatus = null;
        }

        /// <summary>
        /// Формирование метаданных компонента (свойств компонента и т.п.)
        /// </summary>
        private void UpdateMonitoringMeta()
        {
            Type attrType = typeof(MonitoringClassAttribute);
            // With inherit set to false, only attributes declared on the exact runtime type count,
            // not those on its base types.
            object[] attrs = Attribute.GetCustomAttributes(_objUnderMonitor.GetType(), attrType, false);

            foreach (object a in attrs)
            {
                if (a is MonitoringClassAttribute)
                {
                    MonitoringClassAttribute attrForClass = (MonitoringClassAttribute)a;
                    // These values replace the constructor's name and global name without any
                    // check.
                    _name = attrForClass.DisplayName;
                    _globalName = attrForClass.MonitoringName;
                    _parentGlobalName = attrForClass.ParentName;
                    _monitoringFolder = attrForClass.Folder;
                }
            }

            // Returning here skips the member scan and the type-name fallback as well, so the name
            // can remain empty.
            if (_monitoringProvider == null)
                return;

            // A getter that throws drops its own member only; any other failure ends the member
            // scan silently, keeping whatever was gathered so far.
            try
            {
                PropMember[] monPropList = GetPropMembers();

                foreach (PropMember mi in monPropList)
                {
                    Attribute[] miAttrs = Attribute.GetCustomAttributes(mi.MemberInfo, false);
                    // The test uses the declared member type. A member declared as object that
                    // holds a component is therefore read as a plain property value and is not
                    // adopted as a child.
                    bool propMemberIsComponent = typeof(MonitoringComponent).IsAssignableFrom(mi.Type);

                    foreach (object docAttr in miAttrs)
                    {
                        if (docAttr is MonitoringPropertyAttribute attrForMember)
                        {
                            string key = attrForMember.DisplayName;
                            // An empty or null DisplayName falls back to the member name.
                            if (string.IsNullOrEmpty(key))
                                key = mi.Name;
                            // A component-typed member that carries MonitoringPropertyAttribute
                            // adds no property; it is handled as a child further down.
                            if (!propMemberIsComponent)
                            {
                                object value = mi.Value;
                                _monitoringProps[key] = attrForMember.GetValueString(value);
                            }
                        }

                        // Here a null or empty value sets the name to empty, which the fallback
                        // below turns into the type name. Members are sorted by name, so when
                        // several members carry this attribute the last one in that order wins.
                        if (docAttr is MonitoringNameAttribute)
                        {
                            object value = mi.Value;
                            _name = value?.ToString() ?? string.Empty;
                        }
                    }

                    // Child handling: a child whose name defaulted is renamed after the member, so
                    // a member "Worker" holding a default-named component shows as "Worker". The
                    // parent is set only when the child has none.
                    if (propMemberIsComponent)
                    {
                        object miValue = mi.Value;
                        if (miValue is MonitoringComponent innerComponent)
                        {
                            if (innerComponent.DisplayNameIfDefault)
                                innerComponent.Monitoring_SetDisplayName(mi.Name);
                            if (innerComponent.Parent == null)
                                innerComponent.Monitoring_SetParent(this);

                            // SetDisplayName and SetParent have each already passed the child to
                            // the provider, so one child can be pushed up to three times. Children
                            // are registered before this component is registered at the end.
                            _monitoringProvider.UpdateMonitoringComponent(innerComponent);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // The type-name fallback applies only when no attribute, constructor argument or name
            // member produced a name.
            if (_name == string.Empty)
            {
                _name = _objUnderMonitor.GetType().Name;
                _displayNameIsDefault = true;
            }

            _monitoringProvider.UpdateMonitoringComponent(this);
        }

        #region IMonitoringComponent implementation
        /// <summary>
        /// Send message (like a log message) to the monitoring
        /// </summary>
        public void Monitoring_SendMessage(string msg)
        {
            // Without a provider the message is dropped silently; Monitoring_SendError behaves the
            // same way.
            if (_monitoringProvider == null)
                return;

            _monitoringProvider.SendMessage(msg, Id);
        }

        /// <summary>
        /// Send error message to the monitoring
        /// </summary>
        public void Monitoring_SendError(string msg)
        {
            if (_monitoringProvider == null)
                return;

            _monitoringProvider.SendError(msg, Id);
        }

        /// <summary>
        /// Set the status for component
        /// </summary>
        public void Monitoring_SetStatus(MonitoringItemStatus status, bool send = false)
        {
            // Also re-reads the monitored members through UpdateMonitoring. Here send defaults to
            // false, while a direct UpdateMonitoring call defaults to true.
            _monitoringStatus = status;
            UpdateMonitoring(send);
        }

        /// <summary>
        /// Set the display name of the component
        /// </summary>
        public void Monitoring_SetDisplayName(string displayName, bool send = false)
        {
            // Clearing the default flag stops a parent's scan from renaming this component after
            // its member.
            _name = displayName;
            _displayNameIsDefault = false;
            _monitoringProvider?.UpdateMonitoringComponent(this, send);
        }

        public void Monitoring_SetFolder(string folderPath, bool send = false)
        {
            // Only stores the path and re-registers; AddFolder below is the call that hands a
            // folder hierarchy to the provider.
            _monitoringFolder = folderPath;
            _monitoringProvider?.UpdateMonitoringComponent(this, send);
        }

        /// <summary>
        /// Set the parent-component for the current component
        /// </summary>
        public void Monitoring_SetParent(IMonitoringComponent parent, bool send = false)
        {
            // Replaces any existing parent. The constructor scan of a parent only fills this in
            // when it is null.
            _monitoringParent = parent;
            _monitoringProvider?.UpdateMonitoringComponent(this, send);
        }

        /// <summary>
        /// Update the monitoring (re-read the 'monitored' fields)
        /// </summary>
        public void UpdateMonitoring(bool send = true)
        {
            // The members are re-read before the push, so the provider sees current values.
            UpdateProps();
            _monitoringProvider?.UpdateMonitoringComponent(this, send);
        }

        public void MonitoringStartAutosend(int intervalMs)
        {
            // Cancels the loop that the previous call of this overload started, so at most one
            // loop per component runs through this path.
            _cancellationTokenSrc?.Cancel();
            _cancellationTokenSrc = new CancellationTokenSource();
            MonitoringStartAutosend(intervalMs, _cancellationTokenSrc.Token);
        }

        public void MonitoringStopAutosend()
        {
            _cancellationTokenSrc?.Cancel();
        }

        /// <summary>
        /// Start periodically sending component monitoring data with the defined interval
        /// </summary>
        /// <param name="intervalMs">interval in milliseconds</param>
        /// <param name="token">token that stops the sending</param>
        public void MonitoringStartAutosend(int intervalMs, CancellationToken token)
        {
            // The token is checked once before each wait and the delay itself is not cancellable.
            // The first update therefore comes one interval after the start, and a cancellation
            // during a wait still lets that cycle's update run.
            Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    await Task.Delay(intervalMs);
                    UpdateMonitoring();
                }
            }, token);
        }

        /// <summary>
        /// Adding an arbitrary folder to the component 
        ///<para>Example:</para>
        ///<para>AddFolder("Pool1/Thread1");</para>
        ///<para>AddFolder("Pool1/Thread2/Subthread");</para>
        /// </summary>
        /// <param name="path">Имя папки/иерархия папок с разделитель '/'</param>
        public void AddFolder(string path)
        {
            _monitoringProvider?.AddFolder(this, path);
        }

        #endregion

        #region IMonitoringComponent methods
        /// <summary>
        /// Returns the field itself rather than a copy, so holders see later re-reads.
        /// </summary>
        public Dictionary<string, string> MonitoringProps => _monitoringProps;

        public MonitoringItemStatus? MonitoringStatus => _monitoringStatus;

        public string GlobalName => _globalName;

        public bool DisplayNameIfDefault => _displayNameIsDefault;

        /// <summary>
        /// Display name
        /// </summary>
        public string Name => _name;

        public IMonitoringComponent Parent => _monitoringParent;

        public string Folder => _monitoringFolder;

        public string ParentGlobalName => _parentGlobalName;

        #endregion

        /// <summary>
        /// Update 'monitored' properties
        /// </summary>
        private void UpdateProps()
        {
            // A component built with a null object has nothing to re-read.
            if (_objUnderMonitor == null) return;
            try
            {
                // Keys are only added or overwritten, never removed. A member whose getter starts
                // throwing is dropped from the scan and keeps its last stored value.
                PropMember[] propMembers = GetPropMembers();

                foreach (PropMember mi in propMembers)
                {
                    Attribute[] miAttrs = Attribute.GetCustomAttributes(mi.MemberInfo, false);

                    foreach (Attribute docAttr in miAttrs)
                    {
                        if (docAttr is MonitoringPropertyAttribute attrForMember)
                        {
                            string key = attrForMember.DisplayName;
                            if (string.IsNullOrEmpty(key))
                                key = mi.Name;
                            object value = mi.Value;

                            // Members that are components themselves are children, not properties.
                            if (!typeof(MonitoringComponent).IsAssignableFrom(mi.Type))
                                _monitoringProps[key] = attrForMember.GetValueString(value);
                        }

                        // Unlike the constructor scan, an empty or null value is ignored here and
                        // the current name stays.
                        if (docAttr is MonitoringNameAttribute)
                        {
                            string n = mi.Value?.ToString() ?? string.Empty;
                            if (n.Any())
                            {
                                _name = n;
                                _displayNameIsDefault = false;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Get object members (properties and fields)
        /// </summary>
        private PropMember[] GetPropMembers()
        {

            // With no binding flags, this returns public instance and static members, so public
            // static properties and fields are read too.
            PropertyInfo[] props = _objUnderMonitor.GetType().GetProperties();
            FieldInfo[] fields = _objUnderMonitor.GetType().GetFields();
            // Reading every public property runs its getter, indexed properties aside; a getter
            // that throws leaves out its own member only.
            var propMembers = props.Where(x => x.GetIndexParameters().Length == 0).Select(x => ReadMember(x, x.PropertyType, x.GetValue));
            var fieldMembers = fields.Select(x => ReadMember(x, x.FieldType, x.GetValue));

            // PropMember has no equality override, so Union removes no entries and works as a
            // concatenation. Nulls from failed reads are removed, and sorting by name fixes the
            // order in which later members override earlier ones.
            return propMembers.Union(fieldMembers).Where(x => x != null).OrderBy(x => x.Name).ToArray();
        }

        /// <summary>
        /// Returns null when the getter throws, so that one member is left out. The lazy Select
        /// calls this while the array is built.
        /// </summary>
        private PropMember ReadMember(MemberInfo member, Type type, Func<object, object> getValue)
        {
            try
            {
                return new PropMember(member, member.Name, type, getValue(_objUnderMonitor));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// DTO for properties & fields descriptions
        /// </summary>
        private class PropMember
        {
            /// <summary>
            /// A snapshot: the value is read once per scan, not on each access.
            /// </summary>
            public readonly MemberInfo MemberInfo;
            public readonly string Name;
            public readonly Type Type;
            public readonly object Value;
            public PropMember(MemberInfo member, string name, Type type, object value)
            {
                MemberInfo = member;
                Name = name;
                Type = type;
                Value = value;
            }
        }
    }
}
