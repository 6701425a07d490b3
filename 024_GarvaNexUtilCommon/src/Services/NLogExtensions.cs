/*
 * Adds an AppBuilder extension that routes Avalonia logging into NLog and returns the builder.
 */
using Avalonia;
using Avalonia.Logging;

namespace GarvaNex.UtilCommon.Services;

public static class NLogExtensions
{
    public static AppBuilder UseNLog(this AppBuilder builder)
    {
        Logger.Sink = new NLogSink();
        return builder;
    }
}
