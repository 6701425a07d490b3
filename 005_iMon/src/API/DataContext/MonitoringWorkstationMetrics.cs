/*
 * Wraps workstation metrics; Data stays null until it is assigned.
 */
namespace iMon.API.DataContext
{
    public class MonitoringWorkstationMetrics
    {
        public WorkstationMetrics Data { get; set; }
    }
}
