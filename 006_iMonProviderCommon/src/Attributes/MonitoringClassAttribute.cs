/*
 * Attribute types that attach display metadata to monitored classes and their properties. Property
 * attributes hold a display name and turn a property value into text through GetValueString. The
 * Boolean, date and time-span subclasses override it with fixed formats, and return an empty
 * string when the value is of another type. The class attribute carries display, monitoring,
 * parent and folder names plus a settable parent id, while the name attribute holds no data.
 */
using System;

namespace iMon.Provider.Common.Attributes
{
    // attribute to metadata for property in class
    public class MonitoringBooleanAttribute : MonitoringPropertyAttribute
    {
        private string _falseString;

        private string _trueString;

        /// <summary>
        /// Both labels default to empty, so an attribute given only a name renders true and false
        /// as empty text; note that the false label comes before the true label.
        /// </summary>
        public MonitoringBooleanAttribute(string name = "", string falseString = "", string trueString = "") : base(name)
        {
            _trueString = trueString;
            _falseString = falseString;
        }

        public override string GetValueString(object value)
        {
            if (value is bool)
            {
                // With falseString "No" and trueString "Yes", a boxed true returns "Yes"; null
                // fails the type check and returns empty.
                return (bool)value ? _trueString : _falseString;
            }
            else
            {
                return string.Empty;
            }
        }
    }

    // class to metadata for monitoring class
    public class MonitoringClassAttribute : Attribute
    {
        private string _displayName = string.Empty;

        private string _monitoringName = string.Empty;

        private string _parentName = string.Empty;

        private string _folder = string.Empty;

        public MonitoringClassAttribute() { }

        /// <summary>
        /// The globalName argument is stored as MonitoringName; an attribute written without
        /// arguments binds to the parameterless constructor, leaving all four names empty through
        /// the field initializers.
        /// </summary>
        public MonitoringClassAttribute(string displayName = "", string globalName = "", string parentName = "", string folder = "")
        {
            _displayName = displayName;
            _monitoringName = globalName;
            _parentName = parentName;
            _folder = folder;
        }

        public string DisplayName
        {
            get
            {
                return _displayName;
            }
        }

        public string MonitoringName
        {
            get
            {
                return _monitoringName;
            }
        }

        public string ParentName
        {
            get
            {
                return _parentName;
            }
        }

        public string Folder
        {
            get
            {
                return _folder;
            }
        }

        /// <summary>
        /// Guid? cannot be an attribute argument, so this can only be assigned in code on an
        /// attribute instance; null means no parent id has been set.
        /// </summary>
        public Guid? MonitoringParentId { get; set; }
    }

    // attribute to metadata for property in class
    public class MonitoringDateAttribute : MonitoringPropertyAttribute
    {
        public MonitoringDateAttribute(string name = "") : base(name)
        {
        }

        public override string GetValueString(object value)
        {
            if (value is DateTime)
            {
                // Uses a fixed day.month.year pattern with a 24-hour clock and seconds, whatever
                // the value's Kind.
                return ((DateTime)value).ToString("dd.MM.yyyy HH:mm:ss");
            }
            else
            {
                return string.Empty;
            }
        }
    }

    // attribute to metadata for monitoring name
    public class MonitoringNameAttribute : Attribute
    {
        /// <summary>
        /// Marker only: its presence on a member is the whole of its information.
        /// </summary>
        public MonitoringNameAttribute() { }
    }

    // attribute to metadata for property in class
    public class MonitoringPropertyAttribute : Attribute
    {
        private string _displayName = string.Empty;

        public MonitoringPropertyAttribute(string name = "")
        {
            _displayName = name;
        }

        public virtual string GetValueString(object value)
        {
            // Null gives empty text and anything else uses its own ToString, so subclasses
            // override only to impose a fixed format.
            return value?.ToString() ?? string.Empty;
        }
        public string DisplayName { get { return _displayName; } }
    }

    // attribute to metadata for property in class
    public class MonitoringTimeSpanAttribute : MonitoringPropertyAttribute
    {
        public MonitoringTimeSpanAttribute(string name = "") : base(name)
        {
        }

        public override string GetValueString(object value)
        {
            if (value is TimeSpan)
            {
                // hh is the hours component alone, so whole days are dropped: 1 day 2 hours 3
                // minutes 4 seconds formats as "02:03:04".
                return ((TimeSpan)value).ToString(@"hh\:mm\:ss");
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
