/*
 * Holds the entity classes and contexts the tests share. TestStore places each named database in a
 * temp folder. BlogContext maps blogs, posts and a row of every mapped type, while ModelContext
 * takes its model from the test. Both contexts collect selected log messages in a Log list the
 * tests inspect, and BlogContext.Create returns a freshly built database with that list emptied.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace Bradenex.EntityFrameworkCore.Zen.Tests;

/// <summary>
/// Databases of the tests: one file each, in a folder of this test run.
/// </summary>
public static class TestStore
{
    /// <summary>
    /// All test databases go under one folder in the system temp path.
    /// </summary>
    public static string Folder { get; } = Path.Combine(Path.GetTempPath(), "zen-tests");

    /// <summary>
    /// The given name becomes the database name, and the folder is where its file is kept.
    /// </summary>
    public static string ConnectionString(string database)
        => $"Database Name={database};DbFileDirectoryPath={Folder}";

    public static string FilePath(string database)
        => Path.Combine(Folder, database + ".db");
}

public class Blog
{
    public int Id { get; set; }

    /// <summary>
    /// Maps to nvarchar(50), as the scaffolding tests read back.
    /// </summary>
    [MaxLength(50)]
    public string Name { get; set; } = "";

    public DateTime Created { get; set; }

    public double Rating { get; set; }

    /// <summary>
    /// Updates and deletes compare Version with its original value, which the conflict test relies
    /// on.
    /// </summary>
    [ConcurrencyCheck]
    public int Version { get; set; }

    public List<Post> Posts { get; set; } = [];
}

public class Post
{
    public long Id { get; set; }

    public string Title { get; set; } = "";

    /// <summary>
    /// Foreign key to Blog by naming convention; deleting a blog cascades to its posts, as the
    /// scaffolding tests read back.
    /// </summary>
    public int BlogId { get; set; }

    public Blog Blog { get; set; } = null!;
}

/// <summary>
/// One property of each CLR type that ZenTypeMappingSource maps.
/// </summary>
public class AllTypes
{
    public int Id { get; set; }
    public long Long { get; set; }
    public short Short { get; set; }
    public byte Byte { get; set; }
    public sbyte SByte { get; set; }
    public bool Bool { get; set; }
    public double Double { get; set; }
    public float Float { get; set; }
    public decimal Decimal { get; set; }
    public DateTime DateTime { get; set; }
    public DateTimeOffset DateTimeOffset { get; set; }
    public TimeSpan TimeSpan { get; set; }
    public Guid Guid { get; set; }
    public string? String { get; set; }
    public byte[]? Bytes { get; set; }
    public int? NullableInt { get; set; }
}

public class BlogContext(string database, Action<ZenDbContextOptionsBuilder>? zenOptions = null) : DbContext
{
    public DbSet<Blog> Blogs => Set<Blog>();

    public DbSet<Post> Posts => Set<Post>();

    public DbSet<AllTypes> AllTypes => Set<AllTypes>();

    /// <summary>
    /// LogTo fills it with executed commands and the decimal warning only.
    /// </summary>
    public List<string> Log { get; } = [];

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        => optionsBuilder
            .UseZen(TestStore.ConnectionString(database), zenOptions!)
            .LogTo(Log.Add, [RelationalEventId.CommandExecuted, ZenEventId.DecimalTypeDefaultWarning]);

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // These index options reach both the DDL and the catalog the scaffolding tests read.
        modelBuilder.Entity<Blog>().HasIndex(b => b.Name).IsUnique().IsNotModifiable();
        modelBuilder.Entity<Post>().HasIndex(p => p.Title).IsPartial();
    }

    /// <summary>
    /// A new database with its tables.
    /// </summary>
    public static BlogContext Create(string database, Action<ZenDbContextOptionsBuilder>? zenOptions = null)
    {
        var context = new BlogContext(database, zenOptions);
        // Deleting first removes what an earlier run left, so every Create starts from empty
        // tables.
        context.Database.EnsureDeleted();
        context.Database.EnsureCreated();
        // Clearing removes the creation commands, so tests see only the commands they run.
        context.Log.Clear();
        return context;
    }
}

/// <summary>
/// A context whose model each test gives.
/// </summary>
public class ModelContext(string database, Action<ModelBuilder> model) : DbContext
{
    public List<string> Log { get; } = [];

    /// <summary>
    /// EF caches one model per context type by default. Each ModelContext builds its model from a
    /// delegate, so the key factory below makes the delegate part of the cache key.
    /// </summary>
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        => optionsBuilder
            .UseZen(TestStore.ConnectionString(database))
            .LogTo(Log.Add, [ZenEventId.DecimalTypeDefaultWarning])
            .ReplaceService<IModelCacheKeyFactory, ModelKeyFactory>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
        => model(modelBuilder);

    private sealed class ModelKeyFactory : IModelCacheKeyFactory
    {
        /// <summary>
        /// Contexts given the same delegate share one model, and designTime keeps design-time and
        /// runtime models apart.
        /// </summary>
        public object Create(DbContext context, bool designTime)
            => (((ModelContext)context).Model_, designTime);
    }

    /// <summary>
    /// Lets the nested key factory read the primary-constructor parameter.
    /// </summary>
    private Action<ModelBuilder> Model_ => model;
}

public class Item
{
    /// <summary>
    /// A short key, so identity strategies give SMALLIDENTITY. Price has no precision, which logs
    /// the decimal warning unless a test sets one.
    /// </summary>
    public short Id { get; set; }
    public string? Name { get; set; }
    public long Number { get; set; }
    public decimal Price { get; set; }
}
