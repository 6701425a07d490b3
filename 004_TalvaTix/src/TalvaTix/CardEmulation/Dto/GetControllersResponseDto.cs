namespace TalvaTix.CardEmulation.Dto;

/// <summary>
/// Maps the driver list JSON of the driver manager; property names are the wire names.
/// </summary>
public class GetControllersResponseDto
{
    public DriverDto[] drivers { get; set; } = [];
}

public class DriverDto
{
    public uint deviceSerialNumberDec { get; set; }
}
