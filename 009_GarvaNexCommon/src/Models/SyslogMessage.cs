/*
 * An immutable syslog entry: priority, timestamp, host and message text.
 */
namespace GarvaNex.Common.Models;

public record SyslogMessage(int Priority, DateTime Timestamp, string Host, string Message);
