/*
 * Checks how model configuration turns into Zen DDL: identity column types chosen by the CLR type,
 * index options, and the errors and warnings for invalid mappings. Scripts come from
 * GenerateCreateScript, which builds the DDL without running it. The last test also creates the
 * database to show that shortened names work in real inserts and queries.
 */
using Microsoft.EntityFrameworkCore.Metadata;

namespace Bradenex.EntityFrameworkCore.Zen.Tests;

public class ModelConfigurationTests
{
    [Fact]
    public void Identity_columns_and_index_options_reach_the_ddl_and_the_keys_number_themselves()
    {
        using var context = BlogContext.Create("Ddl");
        var script = context.Database.GenerateCreateScript();

        // Blog's int key gives IDENTITY and Post's long key gives BIGIDENTITY. The index clauses
        // come from BlogContext's OnModelCreating.
        Assert.Contains("\"Id\" IDENTITY NOT NULL", script);
        Assert.Contains("\"Id\" BIGIDENTITY NOT NULL", script);
        Assert.Contains("CREATE UNIQUE NOT MODIFIABLE INDEX \"IX_Blogs_Name\" ON \"Blogs\" (\"Name\")", script);
        Assert.Contains("CREATE PARTIAL INDEX \"IX_Posts_Title\" ON \"Posts\" (\"Title\")", script);

        context.Add(new Blog { Name = "One", Posts = [new Post { Title = "P" }] });
        context.SaveChanges();
        // Both keys are generated by the new database, so each starts at 1.
        Assert.Equal((1, 1L), (context.Blogs.Single().Id, context.Posts.Single().Id));
    }

    [Fact]
    public void Strategies_set_on_the_model_or_a_property_choose_the_identity_type_by_size()
    {
        using var context = new ModelContext("Strategy", b =>
        {
            // The model-wide setting reaches the short key as SMALLIDENTITY. Number, a long that
            // is not a key, gets BIGIDENTITY from its own setting.
            b.UseIdentityColumns();
            b.Entity<Item>().Property(i => i.Number).UseIdentityColumn();
            b.Entity<Item>().Property(i => i.Price).HasPrecision(10, 2);
        });
        var script = context.Database.GenerateCreateScript();

        Assert.Contains("\"Id\" SMALLIDENTITY NOT NULL", script);
        Assert.Contains("\"Number\" BIGIDENTITY NOT NULL", script);

        // None set on the model through the convention builder leaves the short key a plain
        // smallint.
        using var none = new ModelContext("NoStrategy", b =>
        {
            ((IConventionModel)b.Model).Builder.HasValueGenerationStrategy(ZenValueGenerationStrategy.None);
            b.Entity<Item>().Property(i => i.Price).HasPrecision(10, 2);
        });
        Assert.Contains("\"Id\" smallint NOT NULL", none.Database.GenerateCreateScript());
    }

    [Fact]
    public void Mistakes_in_the_model_give_the_zen_errors()
    {
        // The fluent API throws for a string property.
        var identity = Assert.Throws<ArgumentException>(
            () => new ModelBuilder().Entity<Item>().Property(i => i.Name).UseIdentityColumn());
        Assert.Contains("'Name' of the entity type 'Item' is of type 'string'", identity.Message);
        var name = (IConventionProperty)new ModelBuilder().Entity<Item>().Property(i => i.Name).Metadata;
        // The convention builder refuses the string property by returning null instead of
        // throwing.
        Assert.Null(name.Builder.HasValueGenerationStrategy(ZenValueGenerationStrategy.IdentityColumn));

        using var unqualified = new ModelContext("Unqualified", b => b.Entity<Item>().Property(i => i.Name).HasColumnType("varchar"));
        // The store type is checked when the model is built, which reading Model triggers.
        var type = Assert.ThrowsAny<Exception>(() => unqualified.Model);
        Assert.Contains("The store type 'varchar' of the property 'Name' needs a length", type.Message);

        using var qualified = new ModelContext("Qualified", b => b.Entity<Item>().Property(i => i.Name).HasColumnType("varchar(30)"));
        Assert.Equal("varchar(30)", qualified.Model.FindEntityType(typeof(Item))!.FindProperty("Name")!.GetColumnType());
    }

    [Fact]
    public void A_decimal_without_type_or_precision_is_warned_of()
    {
        using var context = new ModelContext("Decimal", b => b.Entity<Item>());
        // Reading Model builds it, which is when the warning about Price is logged.
        _ = context.Model;

        Assert.Contains(context.Log, l => l.Contains("No store type was given for the decimal property 'Price' on the entity type 'Item'"));
    }

    [Fact]
    public void Identifiers_longer_than_20_characters_are_shortened_alike_everywhere()
    {
        using var context = new ModelContext("LongNames", b =>
        {
            // The table name has 23 characters and the column name 22, both over 20. The index on
            // Number also gets a name longer than 20.
            b.Entity<Item>().ToTable("InventoryItemsOfTheShop").Property(i => i.Price).HasColumnName("PriceIncludingAllTaxes").HasPrecision(10, 2);
            b.Entity<Item>().HasIndex(i => i.Number);
        });
        context.Database.EnsureDeleted();
        context.Database.EnsureCreated();

        // Every double-quoted identifier in the script is collected, and each must be 1 to 20
        // characters long.
        var names = System.Text.RegularExpressions.Regex.Matches(context.Database.GenerateCreateScript(), "\"([^\"]*)\"").Select(m => m.Groups[1].Value).ToList();
        Assert.All(names, n => Assert.InRange(n.Length, 1, 20));
        Assert.Contains(names, n => n.StartsWith("Inventory_"));

        // The insert and the filtered read only work if the names used in queries match the
        // shortened names the tables were created with. Precision (10,2) keeps 0.1 exactly.
        context.Add(new Item { Name = "Nail", Price = 0.1m });
        context.SaveChanges();
        Assert.Equal(0.1m, context.Set<Item>().Single(i => i.Price > 0).Price);
    }
}
