/*
 * Creates the SQLite schema for DatabaseContext: PersonRelations keyed by its text DataProviderId,
 * and Options with an autoincrement integer Id. Down drops both tables. The snapshot describes the
 * same two entities, so EF Core can compare the current model against it when a later migration is
 * added.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace GarvaNex.Common.Models.Database;

/// <summary>
/// Makes the PersonRelations and Options tables.
/// </summary>
[DbContext(typeof(DatabaseContext))]
[Migration("20250101000000_Initial")]
public class InitialMigration : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.CreateTable(
            name: "PersonRelations",
            columns: table => new
            {
                DataProviderId = table.Column<string>(type: "TEXT", nullable: false),
                FaceRecognitionId = table.Column<string>(type: "TEXT", nullable: true),
                CardNum = table.Column<string>(type: "TEXT", nullable: true)
            },
            constraints: table => table.PrimaryKey("PK_PersonRelations", x => x.DataProviderId));

        migrationBuilder.CreateTable(
            name: "Options",
            columns: table => new
            {
                Id = table.Column<int>(type: "INTEGER", nullable: false).Annotation("Sqlite:Autoincrement", true),
                LastUpdate = table.Column<DateTime>(type: "TEXT", nullable: false)
            },
            constraints: table => table.PrimaryKey("PK_Options", x => x.Id));
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // The drop order does not matter, because no foreign key links the two tables.
        migrationBuilder.DropTable(name: "PersonRelations");
        migrationBuilder.DropTable(name: "Options");
    }
}

[DbContext(typeof(DatabaseContext))]
public class DatabaseContextModelSnapshot : ModelSnapshot
{
    protected override void BuildModel(ModelBuilder modelBuilder)
    {
        modelBuilder.HasAnnotation("ProductVersion", "10.0.15");

        modelBuilder.Entity("GarvaNex.Common.Models.Database.Option", b =>
        {
            b.Property<int>("Id").ValueGeneratedOnAdd().HasColumnType("INTEGER");
            b.Property<DateTime>("LastUpdate").HasColumnType("TEXT");
            b.HasKey("Id");
            b.ToTable("Options");
        });

        modelBuilder.Entity("GarvaNex.Common.Models.Database.PersonRelation", b =>
        {
            // As the key, DataProviderId is required in the snapshot too, which matches the NOT
            // NULL column.
            b.Property<string>("DataProviderId").HasColumnType("TEXT");
            b.Property<string>("CardNum").HasColumnType("TEXT");
            b.Property<string>("FaceRecognitionId").HasColumnType("TEXT");
            b.HasKey("DataProviderId");
            b.ToTable("PersonRelations");
        });
    }
}
