/*
 * Models one access point's settings as read from CSV rows, with two CsvHelper header mappings for
 * two file layouts. APConfigMap reads the newer column set, where the recognition mode and
 * terminal token columns may be absent. OldAPConfigMap reads the older layout, which has separate
 * Wiegand in, Wiegand out and relay columns. Every field is text except RecognitionMode, which
 * neither map fills.
 */
namespace GarvaNex.Watcher.Models;

using Common.Constants;
using Common.Services;
using CsvHelper.Configuration;

public class APConfig
{
    public string AccessPointName { get; set; } = string.Empty;
    /// <summary>
    /// Not mapped from CSV, so it keeps the enum's default until code outside the maps assigns it.
    /// </summary>
    public RecognitionMode RecognitionMode { get; set; }

    public string TerminalIP { get; set; } = string.Empty;
    public string NetWiegandIP { get; set; } = string.Empty;
    public string NetWiegandChannel { get; set; } = string.Empty;

    public string StrRecognitionMode { get; set; } = string.Empty;
    public string TerminalToken { get; set; } = string.Empty;

    public string WiegandOutIP { get; set; } = string.Empty;
    public string WiegandOutNumber { get; set; } = string.Empty;
    public string WiegandInIP { get; set; } = string.Empty;
    public string WiegandInNumber { get; set; } = string.Empty;
    public string RelayIP { get; set; } = string.Empty;
    public string RelayNumber { get; set; } = string.Empty;
    /// <summary>
    /// Stored as raw CSV text; it is not parsed as a number here.
    /// </summary>
    public string RelayDelayMs { get; set; } = string.Empty;
}

public sealed class APConfigMap : ClassMap<APConfig>
{
    public APConfigMap()
    {
        Map(m => m.AccessPointName).Name("Access Point Name");
        Map(m => m.TerminalIP).Name("Terminal IP");
        Map(m => m.NetWiegandIP).Name("Net Wiegand IP");
        Map(m => m.NetWiegandChannel).Name("Net Wiegand Channel");

        // With Optional(), files without this column still load, and the property keeps its
        // empty-string default.
        Map(m => m.StrRecognitionMode).Name("Recognition Mode").Optional();
        Map(m => m.TerminalToken).Name("Terminal Token").Optional();
    }
}

public sealed class OldAPConfigMap : ClassMap<APConfig>
{
    public OldAPConfigMap()
    {
        Map(m => m.AccessPointName).Name("name");
        Map(m => m.TerminalIP).Name("display IP");
        
        Map(m => m.WiegandOutIP).Name("wiegand out IP");
        Map(m => m.WiegandOutNumber).Name("wiegand out number");
        Map(m => m.WiegandInIP).Name("wiegand in IP");
        Map(m => m.WiegandInNumber).Name("wiegand in number");
        Map(m => m.RelayIP).Name("relay IP");
        Map(m => m.RelayNumber).Name("relay number");
        Map(m => m.RelayDelayMs).Name("relay delay ms");
    }
}
