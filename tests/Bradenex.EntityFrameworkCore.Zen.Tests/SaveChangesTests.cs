/*
 * Checks that SaveChanges inserts rows and reads back their generated keys, updates and deletes
 * rows, and reports a concurrency conflict when a row no longer matches.
 */
namespace Bradenex.EntityFrameworkCore.Zen.Tests;

public class SaveChangesTests
{
    [Fact]
    public void Insert_reads_identity_back_then_update_and_delete_change_the_row()
    {
        using var context = BlogContext.Create("Save");
        var first = new Blog { Name = "First", Posts = [new Post { Title = "A" }, new Post { Title = "B" }] };
        var second = new Blog { Name = "Second" };
        context.AddRange(first, second);
        // One SaveChanges inserts both blogs and both posts. Post keys are compared after Order
        // because the insert order is not fixed.
        context.SaveChanges();

        Assert.Equal(1, first.Id);
        Assert.Equal(2, second.Id);
        Assert.Equal([1L, 2L], first.Posts.Select(p => p.Id).Order());
        // Log holds the executed commands, and one of them reads the new key through @@IDENTITY.
        Assert.Contains(context.Log, l => l.Contains("@@IDENTITY"));

        first.Name = "Renamed";
        context.Remove(second);
        context.SaveChanges();

        using var other = new BlogContext("Save");
        Assert.Equal(["Renamed"], other.Blogs.Select(b => b.Name).ToArray());
    }

    [Fact]
    public void A_row_changed_by_someone_else_gives_a_concurrency_exception()
    {
        using var context = BlogContext.Create("Conflict");
        var blog = new Blog { Name = "Shared", Version = 1 };
        context.Add(blog);
        context.SaveChanges();

        using (var other = new BlogContext("Conflict"))
        {
            other.Blogs.Single().Version = 2;
            other.SaveChanges();
        }

        blog.Name = "Mine";
        // Version is a concurrency token: the update looks for Version 1, finds 2, and changes no
        // row.
        Assert.Throws<DbUpdateConcurrencyException>(() => context.SaveChanges());

        // Clearing the tracker drops the failed changes, so the next save holds only the delete.
        context.ChangeTracker.Clear();
        context.Remove(new Blog { Id = 99 });
        // No blog has Id 99, so the delete changes no row and is reported the same way.
        Assert.Throws<DbUpdateConcurrencyException>(() => context.SaveChanges());
    }
}
