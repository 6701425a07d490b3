/*
 * A user id and the time its record changed, from the changes table.
 */
namespace TalvaTix.Database.Models;

public class ChangeData
{
    public string UserId { get; set; } = string.Empty;

    public DateTime ChangeDate { get; set; }
}
