namespace TalvaTix.CardEmulation;

public class DriverManagerOptions
{
    /// <summary>
    /// host:port of the driver manager.
    /// </summary>
    public string Host { get; set; } = string.Empty;
}
