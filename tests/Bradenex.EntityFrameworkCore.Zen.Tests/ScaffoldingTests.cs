/*
 * Checks reverse engineering of a Zen database: reading the catalog into a DatabaseModel, writing
 * entity and context code from it, filtering tables, and logging what was found. The fixture
 * creates BlogContext's tables, then adds a Tags table and a view through raw SQL. Each test
 * builds design-time services whose reporter writes into that test's own log.
 */
using Bradenex.EntityFrameworkCore.Zen.Design.Internal;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Scaffolding;
using Microsoft.EntityFrameworkCore.Scaffolding.Metadata;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore.Design.Internal;

namespace Bradenex.EntityFrameworkCore.Zen.Tests;

public class ScaffoldingTests : IClassFixture<ScaffoldingTests.Fixture>
{
    public class Fixture
    {
        public Fixture()
        {
            using var context = BlogContext.Create("Scaffold");
            // Tags has a small identity key, a nullable text column with a text default and a
            // numeric column with a numeric default, cases BlogContext does not produce.
            context.Database.ExecuteSqlRaw("""
                CREATE TABLE "Tags" (
                    "Id" SMALLIDENTITY NOT NULL,
                    "Label" nvarchar(20) NULL DEFAULT 'none',
                    "Weight" numeric(6,2) NOT NULL DEFAULT 1,
                    CONSTRAINT "PK_Tags" PRIMARY KEY ("Id"));
                """);
            // A view, which the reader is expected to return as a DatabaseView.
            context.Database.ExecuteSqlRaw("""CREATE VIEW "BlogNames" AS SELECT "Name" FROM "Blogs" """);
        }
    }

    /// <summary>
    /// xUnit creates a new instance for each test, so each test sees only its own messages.
    /// </summary>
    private readonly List<string> _log = [];
    private readonly IServiceProvider _services;

    public ScaffoldingTests(Fixture _)
    {
        // EF Core's design-time services are built with the list reporter, and the Zen services
        // are added on top.
        var services = new ServiceCollection().AddEntityFrameworkDesignTimeServices(new ListReporter(_log));
        new ZenDesignTimeServices().ConfigureDesignTimeServices(services);
        _services = services.BuildServiceProvider();
    }

    /// <summary>
    /// With no names every table is read; with names only those tables are kept.
    /// </summary>
    private DatabaseModel ReadModel(params string[] tables)
        => _services.GetRequiredService<IDatabaseModelFactory>()
            .Create(TestStore.ConnectionString("Scaffold"), new DatabaseModelFactoryOptions(tables));

    [Fact]
    public void The_scaffolder_writes_a_context_that_calls_UseZen_with_the_tables_keys_and_relationships()
    {
        var code = _services.GetRequiredService<IReverseEngineerScaffolder>().ScaffoldModel(
            TestStore.ConnectionString("Scaffold"),
            new DatabaseModelFactoryOptions(),
            new ModelReverseEngineerOptions(),
            new ModelCodeGenerationOptions { ContextName = "ScaffoldedContext", ModelNamespace = "Shop", ContextNamespace = "Shop" });

        Assert.Contains($"optionsBuilder.UseZen(\"{TestStore.ConnectionString("Scaffold")}\")", code.ContextFile.Code);
        Assert.Contains(".HasForeignKey(d => d.BlogId)", code.ContextFile.Code);
        Assert.Contains("entity.HasIndex(e => e.Name, \"IX_Blogs_Name\")", code.ContextFile.Code);
        // Post's BIGIDENTITY key is kept as an explicit column type in the generated code.
        Assert.Contains("entity.Property(e => e.Id).HasColumnType(\"bigidentity\");", code.ContextFile.Code);
        // File names are the singular entity names, so the AllTypes table and the BlogNames view
        // become AllType and BlogName.
        Assert.Equal(["AllType", "Blog", "BlogName", "Post", "Tag"], code.AdditionalFiles.Select(f => Path.GetFileNameWithoutExtension(f.Path)).Order());
    }

    [Fact]
    public void The_catalog_gives_types_defaults_identities_indexes_and_delete_rules()
    {
        var model = ReadModel();
        var blogs = model.Tables.Single(t => t.Name == "Blogs");
        var tags = model.Tables.Single(t => t.Name == "Tags");

        Assert.IsType<DatabaseView>(model.Tables.Single(t => t.Name == "BlogNames"));
        Assert.DoesNotContain(model.Tables, t => t.Name == "__EFHistory");
        Assert.Equal(["Id", "Name", "Created", "Rating", "Version"], blogs.Columns.Select(c => c.Name));
        Assert.Equal(("identity", ValueGenerated.OnAdd, false), (blogs.Columns[0].StoreType, blogs.Columns[0].ValueGenerated, blogs.Columns[0].IsNullable));
        Assert.Equal("nvarchar(50)", blogs.Columns[1].StoreType);
        Assert.Equal(["smallidentity", "nvarchar(20)", "numeric(6,2)"], tags.Columns.Select(c => c.StoreType));
        // Defaults come back as SQL text without quotes: 'none' as none and 1 as "1". Id has no
        // default.
        Assert.Equal([null, "none", "1"], tags.Columns.Select(c => c.DefaultValueSql));
        Assert.True(tags.Columns[1].IsNullable);

        Assert.Equal(("PK_Blogs", "Id"), (blogs.PrimaryKey!.Name, blogs.PrimaryKey.Columns.Single().Name));
        var index = blogs.Indexes.Single();
        // The index's not-modifiable option is read back as the Zen:Not Modifiable annotation.
        Assert.Equal(("IX_Blogs_Name", true, true), (index.Name, index.IsUnique, index["Zen:Not Modifiable"]));
        Assert.False(model.Tables.Single(t => t.Name == "Posts").Indexes.Single(i => i.Name == "IX_Posts_Title").IsUnique);

        var foreignKey = model.Tables.Single(t => t.Name == "Posts").ForeignKeys.Single();
        // EF's usual name for this key, FK_Posts_Blogs_BlogId, has 21 characters. The name read
        // back has 20 and ends in ~.
        Assert.Equal(("FK_Posts_Blogs_Blog~", "Blogs", ReferentialAction.Cascade), (foreignKey.Name, foreignKey.PrincipalTable.Name, foreignKey.OnDelete));
    }

    [Fact]
    public void A_table_filter_reads_only_the_tables_named()
    {
        Assert.Equal(["Posts"], ReadModel("Posts").Tables.Select(t => t.Name));
        // The names are ordered before comparing, since the order in which tables are read is not
        // asserted.
        Assert.Equal(["Blogs", "Tags"], ReadModel("Tags", "Blogs").Tables.Select(t => t.Name).Order());
    }

    [Fact]
    public void Each_thing_found_is_logged_with_its_message()
    {
        ReadModel();

        Assert.Contains("Found table 'Blogs'.", _log);
        // The ordinal of Name is 2, counting from 1 with Id first.
        Assert.Contains("Found column on table: Blogs, column name: Name, ordinal: 2, data type: nvarchar, length: 50, precision: 50, scale: 0, nullable: False, identity: False, default value: (null).", _log);
        Assert.Contains("Found primary key 'PK_Blogs' on table 'Blogs'.", _log);
        Assert.Contains("Found index 'IX_Blogs_Name' on table 'Blogs', unique: True.", _log);
        Assert.Contains("Found foreign key 'FK_Posts_Blogs_Blog~' on table 'Posts' to principal table 'Blogs', on delete: Cascade.", _log);
    }

    private sealed class ListReporter(List<string> log) : IOperationReporter
    {
        public void WriteError(string message) => Write(message);

        public void WriteWarning(string message) => Write(message);

        public void WriteInformation(string message) => Write(message);

        public void WriteVerbose(string message) => Write(message);

        private void Write(string message)
        {
            // The lock makes each Add exclusive in case reports arrive from more than one thread.
            lock (log)
            {
                log.Add(message);
            }
        }
    }
}
