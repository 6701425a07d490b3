using Npgsql;
using NLog.Config;
using NLog.Targets;

namespace GarvaNex.Lyrix.Tests;

/// <summary>
/// Needs PostgreSQL with the test database of pg-setup.sh.
/// </summary>
public class LyrixWdmDeviceTests
{
    [Fact]
    public async Task SendCardCode_SendsTheCardToTheControllerOfTheIp_AndLogsAnUnknownIp()
    {
        using var wdm = new StandIn("WdmServer", "--Drivers:0=7007");
        // In a $$ raw string single braces stay literal, so the {0}..{4} placeholders are written
        // as they are and only {{wdm.Port}} is filled in. The file is written before the device is
        // created.
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json"), $$"""
            {
              "DbConnectionString": "Host={0};Port={1};Username={2};Password={3};Database={4}",
              "DbHost": "127.0.0.1", "DbPort": "5432", "DbUser": "lyrix", "DbPassword": "lyrix", "DbName": "lyrix",
              "WdmHost": "127.0.0.1", "WdmPort": "{{wdm.Port}}"
            }
            """);
        var controllerId = Guid.NewGuid();
        await using (var connection = new NpgsqlConnection("Host=127.0.0.1;Username=lyrix;Password=lyrix;Database=lyrix"))
        {
            await connection.OpenAsync();
            await using var command = new NpgsqlCommand("DELETE FROM controllers WHERE ip = @ip; INSERT INTO controllers (id, ip) VALUES (@id, @ip)", connection);
            command.Parameters.AddWithValue("id", controllerId);
            command.Parameters.AddWithValue("ip", "127.0.0.10");
            await command.ExecuteNonQueryAsync();
        }
        var log = new MemoryTarget { Layout = "${message}" };
        var config = new LoggingConfiguration();
        config.AddRuleForAllLevels(log);
        NLog.LogManager.Configuration = config;
        var device = new LyrixWdmDevice.LyrixWdmDevice();

        await device.SendCardCode("127.0.0.10", 2, "10110000111100001010101011", "Gate");
        await Assert.ThrowsAsync<InvalidOperationException>(() => device.SendCardCode("127.0.0.11", 2, "1011", "Gate"));

        SpinWait.SpinUntil(() => wdm.Output.Any(l => l.StartsWith("Send card")), 5000);
        Assert.Equal([$"Send card: driver=7007 controller={controllerId} door=2 card=B0F0AAC0 bits=26"], wdm.Output.Where(l => l.StartsWith("Send card")));
        Assert.Contains(log.Logs, l => l.StartsWith("[Gate] Successfully sent card command | IP:127.0.0.10"));
        Assert.Contains(log.Logs, l => l.StartsWith("[Gate] Failed to send card command | IP:127.0.0.11, ADDR:2, CODE:1011"));
    }
}
