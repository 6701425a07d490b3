/*
 * Sends a card code to an access controller through a driver manager host. On first use, it loads
 * the controller list from the database into a static cache that all instances share. Each send
 * then finds the controller by IP and asks the driver manager for its drivers. It builds the
 * controller options and card request from those and sends the card. The database connection
 * string and driver manager host both come from configuration values.
 */
using TalvaTix.CardEmulation;
using TalvaTix.Database;
using TalvaTix.Database.Models;
using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Models;
using GarvaNex.Common.Services;

namespace GarvaNex.LyrixWdmDevice;

public class LyrixWdmDevice : IAcsDevice
{
    /// <summary>
    /// Null until the first SendCardCode, then kept for the life of the process, so controllers
    /// added to the database later are not seen.
    /// </summary>
    private static List<ControllerData>? _controllers;
    private readonly Logger _logger = new("AcsDevice");

    public async Task SendCardCode(string? deviceIp, int deviceChannel, string? cardCode, string? accessPointName)
    {
        try
        {
            _logger.Write(LogType.Info, $"Request to send card code: deviceIp={deviceIp}, deviceChannel={deviceChannel}, cardCode={cardCode}, accessPointName={accessPointName}");

            if (_controllers == null)
            {
                _logger.LogAccessPoint(NLog.LogLevel.Trace, accessPointName, "Load controllers list...");
                _controllers = await GetControllers();
                _logger.LogAccessPoint(NLog.LogLevel.Trace, accessPointName, $"Loaded {_controllers.Count} controllers");
            }

            // First throws when no controller has this IP; the catch below logs it and throws on.
            // Ip.Equals throws if a loaded entry has a null Ip.
            var controller = _controllers.First(i => i.Ip.Equals(deviceIp));

            var driverManagerOptions = new DriverManagerOptions
            {
                Host = GetWdmHost()
            };
            var lyrixCardEmulator = new LyrixCardEmulator();
            // The driver list is fetched again on every call; only the controller list is cached.
            var driversResponse = await lyrixCardEmulator.GetControllersAsync(driverManagerOptions);

            var controllerOptions = new ControllerOptions
            {
                Uuid = controller.Id,
                SerialNumber = driversResponse.drivers.FirstOrDefault()?.deviceSerialNumberDec ?? 0,
            };
            // A null cardCode makes the request fail here, and the catch below logs it and
            // rethrows.
            var request = new SendCardRequest
            {
                u32Door = deviceChannel,
                card = LyrixCardConverter.CardCodeToBytes(cardCode),
                u8BitCount = cardCode!.Length,
            };

            _logger.LogAccessPoint(NLog.LogLevel.Trace, accessPointName, "Sending card...");
            await lyrixCardEmulator.SendCardAsync(driverManagerOptions, controllerOptions, request).ConfigureAwait(false);
            _logger.LogAccessPoint(NLog.LogLevel.Trace, accessPointName, $"Successfully sent card command | IP:{deviceIp}, ADDR:{deviceChannel}, CODE:{cardCode}");
        }
        catch (Exception ex)
        {
            // Every failure is logged and thrown on, so callers can tell success from failure.
            _logger.LogAccessPoint(NLog.LogLevel.Error, accessPointName, $"Failed to send card command | IP:{deviceIp}, ADDR:{deviceChannel}, CODE:{cardCode} | " +
                                                                         $"{ex.Message} | " +
                                                                         $"{ex.InnerException?.Message}");
            throw;
        }

    }

    private static async Task<List<ControllerData>> GetControllers()
    {
        var provider = new LyrixDatabaseProvider(new LyrixDatabaseOptions
        {
            ConnectionString = GetConnectionString()
        });
        return await provider.GetControllersAsync();
    }

    public static string GetConnectionString()
    {
        // DbConnectionString is a composite format string: {0} to {4} receive host, port, user,
        // password and name, in that order.
        return string.Format(Configuration.GetValue("DbConnectionString"),
            Configuration.GetValue("DbHost"),
            Configuration.GetValue("DbPort"),
            Configuration.GetValue("DbUser"),
            Configuration.GetValue("DbPassword"),
            Configuration.GetValue("DbName"));
    }

    public static string GetWdmHost()
    {
        // Joins host and port with a colon, so WdmHost "wdm" and WdmPort "8080" give "wdm:8080".
        return $"{Configuration.GetValue("WdmHost")}:{Configuration.GetValue("WdmPort")}";
    }
}
