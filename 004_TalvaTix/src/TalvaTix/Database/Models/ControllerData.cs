/*
 * A controller's UUID and its IP address, from the controllers table.
 */
namespace TalvaTix.Database.Models;

public class ControllerData
{
    public Guid Id { get; set; }

    public string Ip { get; set; } = string.Empty;
}
