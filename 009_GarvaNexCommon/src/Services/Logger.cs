using GarvaNex.Common.Interfaces;
using NLog;

namespace GarvaNex.Common.Services;

/// <summary>
/// Writes through the NLog logger of the given name; NLog.config beside the program routes it to
/// the file and the console. The property "console" is false when the entry must stay off the
/// console.
/// </summary>
public class Logger : Interfaces.ILogger
{
    private readonly NLog.Logger _logger;

    public Logger(string name)
    {
        _logger = LogManager.GetLogger(name);
    }

    public void Write(LogType type, string text, Exception? ex = null, bool? showInConsole = true)
    {
        var level = type switch
        {
            LogType.Debug => LogLevel.Debug,
            LogType.Error => LogLevel.Error,
            LogType.Trace => LogLevel.Trace,
            LogType.Warning => LogLevel.Warn,
            _ => LogLevel.Info,
        };
        Log(level, text, ex, showInConsole, null);
    }

    public void LogAccessPoint(LogLevel logLevel, string accessPoint, string message, Exception? ex = null, bool? showInConsole = true)
    {
        Log(logLevel, $"[{accessPoint}] {message}", ex, showInConsole, accessPoint);
    }

    private void Log(LogLevel level, string text, Exception? ex, bool? showInConsole, string? accessPoint)
    {
        var entry = LogEventInfo.Create(level, _logger.Name, ex, null, text);
        entry.Properties["console"] = showInConsole != false;
        entry.Properties["AccessPoint"] = accessPoint ?? string.Empty;
        _logger.Log(entry);
    }
}

/// <summary>
/// The argument names that some callers give: noConsole, logToServer, exception.
/// </summary>
public static class LoggerExtensions
{
    public static void Write(this Interfaces.ILogger logger, LogType type, string text, Exception? exception = null, bool noConsole = false, bool logToServer = false)
    {
        logger.Write(type, text, exception, !noConsole);
    }
}
