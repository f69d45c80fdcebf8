using System.Data.Common;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Bradenex.EntityFrameworkCore.Zen.Tests;

public class ShopContext(string database) : DbContext
{
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        => optionsBuilder.UseZen(TestStore.ConnectionString(database));
}

[DbContext(typeof(ShopContext))]
[Migration("20240101000000_Items")]
public class ItemsMigration : Migration
{
    public static bool IsZenSeen { get; private set; }

    protected override void Up(MigrationBuilder migrationBuilder)
    {
        IsZenSeen = migrationBuilder.IsZen();
        migrationBuilder.CreateTable(
            name: "Items",
            columns: table => new
            {
                Id = table.Column<long>(nullable: false).Annotation("Zen:ValueGenerationStrategy", ZenValueGenerationStrategy.IdentityColumn),
                Name = table.Column<string>(type: "nvarchar(40)", nullable: true)
            },
            constraints: table => table.PrimaryKey("PK_Items", x => x.Id));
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
        migrationBuilder.AddColumn<int>("Stock", "Items", nullable: false, defaultValue: 0);
        migrationBuilder.DropIndex("IX_Items_Name", "Items");
        migrationBuilder.AddColumn<long>("ParentId", "Items", nullable: true);
        migrationBuilder.AddForeignKey("FK_Items_Items_ParentId", "Items", "ParentId", "Items", principalColumn: "Id");
    }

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

        context.GetService<IMigrator>().Migrate("Items");
        Assert.True(ItemsMigration.IsZenSeen);
        Assert.Equal(["20240101000000_Items"], context.Database.GetAppliedMigrations());

        context.Database.Migrate();
        context.Database.Migrate();
        Assert.Equal(["20240101000000_Items", "20240102000000_Stock"], context.Database.GetAppliedMigrations());
        Assert.Empty(context.Database.GetPendingMigrations());

        context.Database.ExecuteSqlRaw("INSERT INTO \"Items\" (\"Name\") VALUES ('Nail')");
        Assert.Equal([(1L, 0)], context.Database.SqlQueryRaw<ItemRow>("SELECT \"Id\", \"Stock\" FROM \"Items\"").AsEnumerable().Select(r => (r.Id, r.Stock)));
        Assert.Equal(2, context.Database.SqlQueryRaw<int>("SELECT COUNT(*) AS \"Value\" FROM \"__EFHistory\"").Single());

        // The key that the second migration added to the table is enforced, and goes with its Down.
        context.Database.ExecuteSqlRaw("INSERT INTO \"Items\" (\"Name\", \"ParentId\") VALUES ('Head', 1)");
        Assert.ThrowsAny<DbException>(() => context.Database.ExecuteSqlRaw("INSERT INTO \"Items\" (\"Name\", \"ParentId\") VALUES ('Lost', 99)"));
        context.GetService<IMigrator>().Migrate("Items");
        Assert.Equal(["20240101000000_Items"], context.Database.GetAppliedMigrations());
        Assert.Equal(2, context.Database.SqlQueryRaw<int>("SELECT COUNT(*) AS \"Value\" FROM \"Items\"").Single());
    }

    [Fact]
    public void GenerateScript_wraps_the_migrations_in_a_procedure()
    {
        using var context = new ShopContext("Script");
        var migrator = context.GetService<IMigrator>();

        var script = migrator.GenerateScript();
        Assert.StartsWith("$DQB$ {", script);
        Assert.Matches("CREATE PROCEDURE (PSQLCRT_\\w+)\\(\\)  AS BEGIN ATOMIC", script);
        Assert.Contains("IF NOT EXISTS (SELECT * FROM DBO.FSQLTABLES('Script', '__EFHistory', 'TABLE')) THEN", script);
        Assert.Contains("\"Id\" BIGIDENTITY NOT NULL", script);
        Assert.Contains("CREATE PARTIAL INDEX \"IX_Items_Name\"", script);
        Assert.Contains("DROP INDEX \"Items\".\"IX_Items_Name\"", script);
        Assert.Contains("INSERT INTO \"__EFHistory\" (\"MigrationId\", \"ProductVersion\")", script);

        var idempotent = migrator.GenerateScript(options: MigrationsSqlGenerationOptions.Idempotent);
        Assert.Contains("IF NOT EXISTS (SELECT * FROM \"__EFHistory\" WHERE \"MigrationId\" = '20240102000000_Stock') THEN", idempotent);

        var between = migrator.GenerateScript("20240101000000_Items", "20240102000000_Stock");
        Assert.Contains("\"Stock\"", between);
        Assert.DoesNotContain("CREATE TABLE", between);

        var down = migrator.GenerateScript("20240102000000_Stock", "20240101000000_Items", MigrationsSqlGenerationOptions.Idempotent);
        Assert.Contains("CREATE PROCEDURE PSQLDRP_", down);
        Assert.Contains("IF EXISTS (SELECT * FROM \"__EFHistory\" WHERE \"MigrationId\" = '20240102000000_Stock') THEN", down);
        Assert.Contains("ALTER TABLE \"Items\" DROP COLUMN \"Stock\";", down);
    }

    public record ItemRow(long Id, int Stock);
}
