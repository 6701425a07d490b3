/*
 * Wraps any object in a monitoring component and keeps its own reference to it.
 */
namespace iMon.Provider
{
    public class MonitoringComponentImp : MonitoringComponent
    {
        private object _obj;

        public MonitoringComponentImp(object obj) : base(obj)
        {
            _obj = obj;
        }
    }
}
