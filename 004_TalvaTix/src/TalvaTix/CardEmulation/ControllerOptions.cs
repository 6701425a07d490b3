namespace TalvaTix.CardEmulation;

public class ControllerOptions
{
    public Guid Uuid { get; set; }

    /// <summary>
    /// Serial number of the driver that serves the controller.
    /// </summary>
    public uint SerialNumber { get; set; }
}
