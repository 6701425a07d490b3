/*
 * Holds the Npgsql connection string that each provider query opens.
 */
namespace TalvaTix.Database;

public class LyrixDatabaseOptions
{
    public string ConnectionString { get; set; } = string.Empty;
}
