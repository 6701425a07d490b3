/*
 * Implements Avalonia's ILogSink by sending each event to an NLog logger named after the Avalonia
 * area and mapping Avalonia levels to NLog levels. The constructor replaces NLog's global
 * configuration with the file loaded from the application base directory, so loggers created later
 * use that file.
 */
using Avalonia.Logging;
using NLog;
using NLog.Config;
using System;
using System.IO;
using Logger = NLog.Logger;

namespace GarvaNex.UtilCommon.Services;

public class NLogSink : ILogSink
{
    public NLogSink()
    {
        LogManager.Configuration = new XmlLoggingConfiguration(
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Constants.LogConfigurationFile));
    }



    /// <summary>
    /// Checks the level against the logger for this area, so each area can be filtered separately.
    /// </summary>
    public bool IsEnabled(LogEventLevel level, string area) => GetAreaLogger(area).IsEnabled(LogLevelToNLogLevel(level));

    /// <summary>
    /// The source object becomes the single format argument of messageTemplate.
    /// </summary>
    public void Log(LogEventLevel level, string area, object source, string messageTemplate)
        => GetAreaLogger(area).Log(LogLevelToNLogLevel(level), messageTemplate, source);
        

    /// <summary>
    /// Only propertyValues are passed as format arguments; source is dropped.
    /// </summary>
    public void Log(
        LogEventLevel level,
        string area,
        object source,
        string messageTemplate,
        params object[] propertyValues)
        => GetAreaLogger(area).Log(LogLevelToNLogLevel(level), messageTemplate, propertyValues);
        

    /// <summary>
    /// Get the NLog logger for the given Service area.
    /// </summary>
    private static Logger GetAreaLogger(string area)
        => LogManager.GetLogger(area);

    /// <summary>
    /// Any level not listed falls back to Trace.
    /// </summary>
    private static LogLevel LogLevelToNLogLevel(LogEventLevel level)
        => level switch
        {
            LogEventLevel.Verbose => LogLevel.Trace,
            LogEventLevel.Debug => LogLevel.Debug,
            LogEventLevel.Information => LogLevel.Info,
            LogEventLevel.Warning => LogLevel.Warn,
            LogEventLevel.Error => LogLevel.Error,
            LogEventLevel.Fatal => LogLevel.Fatal,
            _ => LogLevel.Trace
        };
}
