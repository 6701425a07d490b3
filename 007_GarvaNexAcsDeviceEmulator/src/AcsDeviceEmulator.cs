/*
 * Implements IAcsDevice without contacting any device: SendCardCode only writes its four arguments
 * to a debug log through one shared logger and returns.
 */
using System.Threading.Tasks;
using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Services;

namespace GarvaNex.AcsDeviceEmulator
{
    public class AcsDeviceEmulator : IAcsDevice
    {
        public readonly Logger _logger;
        public AcsDeviceEmulator()
        {
            _logger = new Logger("AcsDevice");
        }
        public Task SendCardCode(string deviceIp, int deviceChannel, string cardCode, string accessPointName)
        {
            _logger.Write(LogType.Debug, $"SendCardCode: deviceIp={deviceIp}, deviceChannel={deviceChannel}, cardCode={cardCode}, accessPointName={accessPointName}", null, true);
            // The task is already complete, so callers that await it continue at once.
            return Task.CompletedTask;
        }
    }
}
