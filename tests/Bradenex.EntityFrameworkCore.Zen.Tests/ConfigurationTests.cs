/*
 * Checks that every UseZen overload builds a context that reports itself as Zen and can query the
 * database. It also checks that the plain setup gives ZenExecutionStrategy and that each
 * EnableRetryOnFailure overload gives the retrying strategy. One blog is seeded first, so every
 * configured context must count exactly 1.
 */
using Bradenex.EntityFrameworkCore.Zen.Storage.Internal;
using Microsoft.Extensions.DependencyInjection;
using Pervasive.Data.SqlClient;

namespace Bradenex.EntityFrameworkCore.Zen.Tests;

public class ConfigurationTests
{
    [Fact]
    public void Each_UseZen_overload_configures_a_working_zen_context()
    {
        // The seeding context is disposed before any of the configured contexts is built.
        using (var seed = BlogContext.Create("Configure"))
        {
            seed.Add(new Blog { Name = "Seed" });
            seed.SaveChanges();
        }

        var connectionString = TestStore.ConnectionString("Configure");
        var connection = new PsqlConnection(connectionString);
        // The second and fifth builders share one connection object, used by two contexts in turn;
        // the third hands its connection to the context to own.
        var builders = new DbContextOptionsBuilder[]
        {
            new DbContextOptionsBuilder().UseZen(connectionString),
            new DbContextOptionsBuilder().UseZen(connection),
            new DbContextOptionsBuilder().UseZen(new PsqlConnection(connectionString), contextOwnsConnection: true),
            new DbContextOptionsBuilder<DbContext>().UseZen(connectionString, z => z.CommandTimeout(77)),
            new DbContextOptionsBuilder<DbContext>().UseZen(connection),
            new DbContextOptionsBuilder().UseZen(connectionString).UseInternalServiceProvider(
                new ServiceCollection().AddEntityFrameworkZen().BuildServiceProvider())
        };

        foreach (var builder in builders)
        {
            using var context = new DbContext(builder.Options);
            Assert.True(context.Database.IsZen());
            // The alias Value is needed because SqlQueryRaw of a scalar type reads the column of
            // that name.
            Assert.Equal(1, context.Database.SqlQueryRaw<int>("SELECT COUNT(*) AS \"Value\" FROM \"Blogs\"").Single());
        }

        // Only the fourth builder sets a timeout, so 77 must reach its context's Database.
        Assert.Equal(77, new DbContext(builders[3].Options).Database.GetCommandTimeout());
    }

    [Fact]
    public void The_retry_options_choose_the_execution_strategy()
    {
        using var plain = new BlogContext("Strategy");
        Assert.IsType<ZenExecutionStrategy>(plain.Database.CreateExecutionStrategy());

        // Whether given no arguments, a count, extra error numbers, or all three with a delay,
        // each overload must switch the strategy.
        foreach (var options in new Action<ZenDbContextOptionsBuilder>[]
                 {
                     z => z.EnableRetryOnFailure(),
                     z => z.EnableRetryOnFailure(3),
                     z => z.EnableRetryOnFailure([1]),
                     z => z.EnableRetryOnFailure(3, TimeSpan.FromSeconds(1), [1])
                 })
        {
            using var context = new BlogContext("Strategy", options);
            Assert.IsType<ZenRetryingExecutionStrategy>(context.Database.CreateExecutionStrategy());
        }
    }
}
