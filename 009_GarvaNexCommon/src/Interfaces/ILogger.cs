using NLog;

namespace GarvaNex.Common.Interfaces;

/// <summary>
/// Interface for system logger.
/// </summary>
public interface ILogger
{
    /// <summary>
    /// showInConsole is a nullable bool defaulting to true, so callers can pass null as well as
    /// true or false.
    /// </summary>
    void Write(LogType type, string text, Exception? ex = null, bool? showInConsole = true);
    /// <summary>
    /// Takes NLog's LogLevel rather than LogType, so access-point entries use NLog levels directly.
    /// </summary>
    void LogAccessPoint(LogLevel logLevel, string accessPoint, string message, Exception? ex = null, bool? showInConsole = true);
}

/// <summary>
/// The log type identifiers.
/// </summary>
public enum LogType
{
    Info,
    Debug,
    Error,
    Trace,
    Warning,
    INF = Info, INFO = Info, Information = Info, info = Info,
    ERR = Error, ERROR = Error,
    WRN = Warning, warn = Warning,
    TRC = Trace
};
