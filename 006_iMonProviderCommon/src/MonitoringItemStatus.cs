namespace iMon.Provider.Common
{
    public enum MonitoringItemStatus
    {
        Off,
        Ok,
        Error,
        Unknown,
        /// <summary>
        /// Removed is last; values follow declaration order from zero, so stored numbers shift if
        /// members are reordered.
        /// </summary>
        Removed,
        // Other names the callers use for the values above
        Active = Ok, Run = Ok, PASS = Ok, FAIL = Error,
        Down = Off, STAND_BY = Off, Unavailable = Unknown, NO_DATA = Unknown
    }
}
