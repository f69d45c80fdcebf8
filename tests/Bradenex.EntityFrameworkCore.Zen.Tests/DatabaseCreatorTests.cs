/*
 * Checks the relational database creator. EnsureCreated and EnsureDeleted report whether they
 * changed anything, and they make or remove the database file. The async calls agree with the sync
 * ones. A connection the caller opened keeps its transaction through EnsureCreated. Create alone
 * gives a database with no tables. Most tests begin with EnsureDeleted, so a file left by an
 * earlier run cannot change their first assertions.
 */
namespace Bradenex.EntityFrameworkCore.Zen.Tests;

public class DatabaseCreatorTests
{
    [Fact]
    public void EnsureCreated_makes_the_database_and_its_tables_and_EnsureDeleted_drops_it()
    {
        using var context = new BlogContext("Creator");
        context.Database.EnsureDeleted();
        var creator = context.GetService<IRelationalDatabaseCreator>();

        Assert.False(creator.Exists());
        Assert.True(context.Database.EnsureCreated());
        Assert.True(File.Exists(TestStore.FilePath("Creator")));
        // A second EnsureCreated finds the database already there and returns false.
        Assert.False(context.Database.EnsureCreated());
        Assert.True(creator.Exists());
        Assert.True(creator.HasTables());

        Assert.True(context.Database.EnsureDeleted());
        Assert.False(File.Exists(TestStore.FilePath("Creator")));
        Assert.False(creator.Exists());
        // Deleting again once the file is gone returns false.
        Assert.False(context.Database.EnsureDeleted());
    }

    [Fact]
    public async Task The_async_calls_do_the_same()
    {
        await using var context = new BlogContext("CreatorAsync");
        await context.Database.EnsureDeletedAsync();
        var creator = context.GetService<IRelationalDatabaseCreator>();

        Assert.True(await context.Database.EnsureCreatedAsync());
        Assert.True(await creator.ExistsAsync());
        Assert.True(await creator.HasTablesAsync());
        Assert.False(await context.Database.EnsureCreatedAsync());

        Assert.True(await context.Database.EnsureDeletedAsync());
        Assert.False(await creator.ExistsAsync());
    }

    [Fact]
    public void A_connection_the_caller_opened_stays_open_with_its_transaction()
    {
        using (var context = BlogContext.Create("OpenConnection"))
        {
            context.Database.OpenConnection();
            using var transaction = context.Database.BeginTransaction();
            context.Add(new Blog { Name = "Kept" });
            context.SaveChanges();

            // EnsureCreated must neither close the caller's connection nor end its transaction;
            // the commit after it and the second context's read show the row survived.
            Assert.False(context.Database.EnsureCreated());
            transaction.Commit();
        }

        using var other = new BlogContext("OpenConnection");
        Assert.Equal(["Kept"], other.Blogs.Select(b => b.Name).ToArray());
    }

    [Fact]
    public void A_database_without_tables_has_none_and_EnsureCreated_adds_them()
    {
        using var context = new BlogContext("Empty");
        context.Database.EnsureDeleted();
        var creator = context.GetService<IRelationalDatabaseCreator>();
        // Create makes only the empty database, so HasTables stays false until EnsureCreated adds
        // the model's tables. EnsureCreated still returns true even though the database already
        // existed.
        creator.Create();

        Assert.True(creator.Exists());
        Assert.False(creator.HasTables());
        Assert.True(context.Database.EnsureCreated());
        Assert.True(creator.HasTables());
    }
}
