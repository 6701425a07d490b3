/*
 * A user id and its optional name, read from the users table.
 */
namespace TalvaTix.Database.Models;

public class UserData
{
    public string Id { get; set; } = string.Empty;

    public string? Name { get; set; }
}
