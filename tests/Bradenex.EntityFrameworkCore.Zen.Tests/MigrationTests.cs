/*
 * Runs two migrations against a Zen database through the EF Core migrator and checks the applied
 * history, the rows left after going up and down, and the SQL scripts the provider generates.
 * ShopContext has no entity sets. The DbContext and Migration attributes tie both migration
 * classes to it, and their ids put Items before Stock. A last test scaffolds a migration snapshot
 * with the Zen design-time services to see how a converted key is recorded.
 */
using System.Data.Common;
using Bradenex.EntityFrameworkCore.Zen.Design.Internal;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Design;
using Microsoft.Extensions.DependencyInjection;

namespace Bradenex.EntityFrameworkCore.Zen.Tests;

/// <summary>
/// Each instance opens the database named in the constructor, so each test works on its own
/// database and history.
/// </summary>
public class ShopContext(string database) : DbContext
{
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        => optionsBuilder.UseZen(TestStore.ConnectionString(database));
}

[DbContext(typeof(ShopContext))]
[Migration("20240101000000_Items")]
public class ItemsMigration : Migration
{
    /// <summary>
    /// Static, so the test can read it after the migrator has created and run its own instance of
    /// the migration; it is set only when Up runs.
    /// </summary>
    public static bool IsZenSeen { get; private set; }

    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // IsZen tells whether the builder targets this provider, and the first test expects true.
        IsZenSeen = migrationBuilder.IsZen();
        // The identity annotation on this long key becomes BIGIDENTITY in the generated script.
        migrationBuilder.CreateTable(
            name: "Items",
            columns: table => new
            {
                Id = table.Column<long>(nullable: false).Annotation("Zen:ValueGenerationStrategy", ZenValueGenerationStrategy.IdentityColumn),
                Name = table.Column<string>(type: "nvarchar(40)", nullable: true)
            },
            constraints: table => table.PrimaryKey("PK_Items", x => x.Id));
        // The Partial annotation turns into CREATE PARTIAL INDEX in the script.
        migrationBuilder.CreateIndex("IX_Items_Name", "Items", "Name").Annotation("Zen:Partial", true);
    }

    protected override void Down(MigrationBuilder migrationBuilder)
        => migrationBuilder.DropTable("Items");
}

[DbContext(typeof(ShopContext))]
[Migration("20240102000000_Stock")]
public class StockMigration : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Stock is NOT NULL, so the default of 0 gives existing rows a value. ParentId is
        // nullable, so existing rows need none, and the foreign key then points the table at
        // itself.
        migrationBuilder.AddColumn<int>("Stock", "Items", nullable: false, defaultValue: 0);
        migrationBuilder.DropIndex("IX_Items_Name", "Items");
        migrationBuilder.AddColumn<long>("ParentId", "Items", nullable: true);
        migrationBuilder.AddForeignKey("FK_Items_Items_ParentId", "Items", "ParentId", "Items", principalColumn: "Id");
    }

    /// <summary>
    /// Undoes the Up steps in reverse order, dropping the foreign key before the ParentId column it
    /// uses.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropForeignKey("FK_Items_Items_ParentId", "Items");
        migrationBuilder.DropColumn("ParentId", "Items");
        migrationBuilder.DropColumn("Stock", "Items");
    }
}

public class MigrationTests
{
    [Fact]
    public void Migrate_applies_the_migrations_once_and_records_them()
    {
        using var context = new ShopContext("Migrate");
        context.Database.EnsureDeleted();

        // Migrating to a named target applies only the migrations up to it, so only Items runs
        // here and Stock stays pending.
        context.GetService<IMigrator>().Migrate("Items");
        Assert.True(ItemsMigration.IsZenSeen);
        Assert.Equal(["20240101000000_Items"], context.Database.GetAppliedMigrations());

        // The second call finds nothing pending and leaves the history at two rows, as the count
        // below confirms.
        context.Database.Migrate();
        context.Database.Migrate();
        Assert.Equal(["20240101000000_Items", "20240102000000_Stock"], context.Database.GetAppliedMigrations());
        Assert.Empty(context.Database.GetPendingMigrations());

        // Id and Stock are left out of the insert, so the identity gives 1 and the column default
        // gives 0.
        context.Database.ExecuteSqlRaw("INSERT INTO \"Items\" (\"Name\") VALUES ('Nail')");
        Assert.Equal([(1L, 0)], context.Database.SqlQueryRaw<ItemRow>("SELECT \"Id\", \"Stock\" FROM \"Items\"").AsEnumerable().Select(r => (r.Id, r.Stock)));
        // SqlQueryRaw with a scalar type reads a column named Value, hence the alias.
        Assert.Equal(2, context.Database.SqlQueryRaw<int>("SELECT COUNT(*) AS \"Value\" FROM \"__EFHistory\"").Single());

        // The key that the second migration added to the table is enforced, and goes with its Down.
        context.Database.ExecuteSqlRaw("INSERT INTO \"Items\" (\"Name\", \"ParentId\") VALUES ('Head', 1)");
        // ParentId 99 names no row, so the insert fails. Head's ParentId 1 names Nail.
        Assert.ThrowsAny<DbException>(() => context.Database.ExecuteSqlRaw("INSERT INTO \"Items\" (\"Name\", \"ParentId\") VALUES ('Lost', 99)"));
        // Migrating back to the earlier target runs Stock's Down, and both rows survive the column
        // drops.
        context.GetService<IMigrator>().Migrate("Items");
        Assert.Equal(["20240101000000_Items"], context.Database.GetAppliedMigrations());
        Assert.Equal(2, context.Database.SqlQueryRaw<int>("SELECT COUNT(*) AS \"Value\" FROM \"Items\"").Single());
    }

    [Fact]
    public void GenerateScript_wraps_the_migrations_in_a_procedure()
    {
        using var context = new ShopContext("Script");
        var migrator = context.GetService<IMigrator>();

        // With no arguments the script covers every migration, starting from an empty database. It
        // is wrapped in a procedure and first checks that the history table exists in the database
        // named "Script".
        var script = migrator.GenerateScript();
        Assert.StartsWith("$DQB$ {", script);
        Assert.Matches("CREATE PROCEDURE (PSQLCRT_\\w+)\\(\\)  AS BEGIN ATOMIC", script);
        Assert.Contains("IF NOT EXISTS (SELECT * FROM DBO.FSQLTABLES('Script', '__EFHistory', 'TABLE')) THEN", script);
        Assert.Contains("\"Id\" BIGIDENTITY NOT NULL", script);
        Assert.Contains("CREATE PARTIAL INDEX \"IX_Items_Name\"", script);
        Assert.Contains("DROP INDEX \"Items\".\"IX_Items_Name\"", script);
        Assert.Contains("INSERT INTO \"__EFHistory\" (\"MigrationId\", \"ProductVersion\")", script);

        // Idempotent guards each migration with a lookup in the history table, and adding
        // NoTransactions leaves that guard unchanged.
        var idempotent = migrator.GenerateScript(options: MigrationsSqlGenerationOptions.Idempotent);
        Assert.Contains("IF NOT EXISTS (SELECT * FROM \"__EFHistory\" WHERE \"MigrationId\" = '20240102000000_Stock') THEN", idempotent);
        var idempotentWithFlags = migrator.GenerateScript(options: MigrationsSqlGenerationOptions.Idempotent | MigrationsSqlGenerationOptions.NoTransactions);
        Assert.Contains("IF NOT EXISTS (SELECT * FROM \"__EFHistory\" WHERE \"MigrationId\" = '20240102000000_Stock') THEN", idempotentWithFlags);

        // The from migration counts as already applied, so the script holds only Stock's changes
        // and no CREATE TABLE.
        var between = migrator.GenerateScript("20240101000000_Items", "20240102000000_Stock");
        Assert.Contains("\"Stock\"", between);
        Assert.DoesNotContain("CREATE TABLE", between);

        // Going from the later id to the earlier one runs Down. The procedure gets a different
        // name, and each step runs only if its migration is recorded.
        var down = migrator.GenerateScript("20240102000000_Stock", "20240101000000_Items", MigrationsSqlGenerationOptions.Idempotent);
        Assert.Contains("CREATE PROCEDURE PSQLDRP_", down);
        Assert.Contains("IF EXISTS (SELECT * FROM \"__EFHistory\" WHERE \"MigrationId\" = '20240102000000_Stock') THEN", down);
        Assert.Contains("ALTER TABLE \"Items\" DROP COLUMN \"Stock\";", down);
    }

    [Fact]
    public void The_snapshot_keeps_None_only_on_an_identity_candidate_whose_converter_hides_it()
    {
        using var context = new ModelContext("Snapshot", b =>
        {
            // The short Id is stored as int through the converter. Setting Price's precision keeps
            // the decimal warning out of the model.
            b.Entity<Item>().Property(i => i.Id).HasConversion(v => (int)v, v => (short)v);
            b.Entity<Item>().Property(i => i.Price).HasPrecision(10, 2);
        });
        // EF Core's design-time services and the context's own services come first, and the Zen
        // services are added on top, so the scaffolder writes provider annotations.
        var services = new ServiceCollection().AddEntityFrameworkDesignTimeServices().AddDbContextDesignTimeServices(context);
        new ZenDesignTimeServices().ConfigureDesignTimeServices(services);
        var snapshot = services.BuildServiceProvider().GetRequiredService<IMigrationsScaffolder>().ScaffoldMigration("First", "Shop").SnapshotCode;

        // The snapshot has the key as a plain int; without the None beside it, the next migration
        // would make it an identity column.
        Assert.Matches("Property<int>\\(\"Id\"\\)[^;]*ZenValueGenerationStrategy.None\\);", snapshot);
        // Exactly one None appears, so no other property of Item carries it.
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(snapshot, "ZenValueGenerationStrategy.None"));
    }

    /// <summary>
    /// Target shape for the raw SQL query; its members match the selected column names.
    /// </summary>
    public record ItemRow(long Id, int Stock);
}
