/*
 * Sends relay pulse commands to a NetWiegand controller as HTTP GET requests, logging each one for
 * its access point.
 */
using GarvaNex.Common;
using GarvaNex.Common.Services;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace GarvaNex.Watcher.Services
{
    public static class NetwiegandSender
    {
        private static readonly Logger _logger = new Logger("Netwiegand");

        public static async Task SwitchRelay(string ip, int relayNumber, int pulseDuration, string accessPointName = "")
        {
            _logger.LogAccessPoint(NLog.LogLevel.Trace, accessPointName, $"Switch relay. Port: {relayNumber}, IP: {ip}, Duration: {pulseDuration}", null, true);
            // The relay number goes into the path and the duration goes into the query; relay 2
            // with duration 500 gives "/relay2?pulse=500".
            await MakeRequest($"http://{ip}/relay{relayNumber}?pulse={pulseDuration}");
        }

        private static async Task MakeRequest(string reqStr)
        {
            // Each request is bounded by a 1000 ms timeout passed to Functions.MakeRequest.
            var timeoutMilliseconds = 1000;
            await Functions.MakeRequest(HttpMethod.Get, reqStr, null, null, null, timeoutMilliseconds, null, null);
        }
    }
}
