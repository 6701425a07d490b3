using Microsoft.EntityFrameworkCore;

namespace GarvaNex.Common.Models.Database;

/// <summary>
/// The SQLite database that the Replicator fills and the Watcher reads. The setting DatabasePath
/// names the file (relative to the executable's folder; GarvaNex.db by default), so that both
/// programs can point at one file.
/// </summary>
public class DatabaseContext : DbContext
{
    public DbSet<PersonRelation> PersonRelations { get; set; } = null!;
    public DbSet<Option> Options { get; set; } = null!;

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        var path = Path.Combine(AppContext.BaseDirectory, Configuration.GetValue("DatabasePath") ?? "GarvaNex.db");
        optionsBuilder.UseSqlite($"Data Source={path}");
    }
}

/// <summary>
/// Keyed by DataProviderId: DatabaseService matches and updates relations by it.
/// </summary>
public class PersonRelation
{
    [System.ComponentModel.DataAnnotations.Key]
    public string? DataProviderId { get; set; }
    public string? FaceRecognitionId { get; set; }
    public string? CardNum { get; set; }
}

public class Option
{
    public int Id { get; set; }
    public DateTime LastUpdate { get; set; }
}
