using System.Net.Http;
using System.Threading.Tasks;
using GarvaNex.Common;
using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Services;

namespace GarvaNex.NetwiegandDevice
{
    /// <summary>
    /// Holds no device state; all target details arrive with each call.
    /// </summary>
    public class NetwiegandDevice : IAcsDevice
    {
        #region Variables

        public readonly Logger _logger;
        #endregion

        #region Constructor

        public NetwiegandDevice()
        {
            _logger = new("AcsDevice");
        }

        #endregion

        #region Methods

        /// <summary>
        /// Send card code to device via HTTP request
        /// </summary>
        /// <param name="deviceIp">Device IP address</param>
        /// <param name="deviceChannel">Wiegand channel</param>
        /// <param name="cardCode">Card code</param>
        /// <param name="accessPointName">Access point name</param>
        /// <returns>Task</returns>
        public async Task SendCardCode(string deviceIp, int deviceChannel, string cardCode, string accessPointName)
        {
            // Every request is logged before the HTTP call, so the entry exists even when the
            // device request fails or times out.
            _logger.Write(LogType.Info,
                $"Request to send card code: deviceIp={deviceIp}, deviceChannel={deviceChannel}, cardCode={cardCode}, accessPointName={accessPointName}");

            var requestUri = string.Format("http://{0}/wiegand{1}?out={2}", deviceIp, deviceChannel, cardCode);

            // Make request to device Wiegand output endpoint
            await Functions.MakeRequest(HttpMethod.Get,
                requestUri,
                null,
                null,
                null,
                Common.Models.Configuration.GetIntValue("RequestTimeoutMs"));
        }
        #endregion
    }
}
