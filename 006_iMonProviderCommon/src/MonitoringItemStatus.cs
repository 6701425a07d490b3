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
        Removed
    }
}
