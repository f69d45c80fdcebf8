/*
 * Checks how failures pass through the execution strategies. Without retries, a transient failure
 * is wrapped once in an InvalidOperationException that names EnableRetryOnFailure, and a
 * PsqlException passes unwrapped. With retries, a transient failure or a listed error number is
 * tried again up to the limit, and an unlisted number fails on the first call.
 */
using Pervasive.Data.SqlClient;

namespace Bradenex.EntityFrameworkCore.Zen.Tests;

public class ExecutionStrategyTests
{
    [Fact]
    public async Task The_default_strategy_turns_a_transient_failure_into_one_error_and_lets_others_through()
    {
        using var context = new BlogContext("Default");
        var strategy = context.Database.CreateExecutionStrategy();
        var calls = 0;

        // TimeoutException is treated as transient, yet the default strategy runs the delegate
        // only once.
        var error = Assert.Throws<InvalidOperationException>(() => strategy.Execute(() => { calls++; throw new TimeoutException(); }));
        Assert.Contains("EnableRetryOnFailure", error.Message);
        Assert.IsType<TimeoutException>(error.InnerException);
        Assert.Equal(1, calls);

        await Assert.ThrowsAsync<InvalidOperationException>(() => strategy.ExecuteAsync(() => throw new TimeoutException()));
        // The query's PsqlException is not wrapped, unlike the timeouts above.
        Assert.Throws<PsqlException>(() => context.Blogs.ToList());
    }

    [Fact]
    public void EnableRetryOnFailure_retries_transient_failures_and_the_error_numbers_it_is_given()
    {
        using var context = new BlogContext("Retry", z => z.EnableRetryOnFailure(2, TimeSpan.FromMilliseconds(1), [1]));
        context.Database.EnsureDeleted();
        // Create without EnsureCreated leaves no Blogs table, so each Blogs query below fails.
        context.GetService<IRelationalDatabaseCreator>().Create();
        var strategy = context.Database.CreateExecutionStrategy();
        var calls = 0;

        // With a limit of 2 retries, two timeouts and then a success make three calls, and the
        // result is the third call's count.
        Assert.Equal(3, strategy.Execute(() => ++calls < 3 ? throw new TimeoutException() : calls));

        // SQLite's error 1 (no such table) is one of the numbers given: tried three times in all.
        calls = 0;
        var error = Assert.Throws<RetryLimitExceededException>(() => strategy.Execute(() =>
        {
            calls++;
            return context.Blogs.ToList();
        }));
        Assert.IsType<PsqlException>(error.InnerException);
        Assert.Equal(3, calls);

        // Other numbers are not retried.
        using var other = new BlogContext("Retry", z => z.EnableRetryOnFailure([19]));
        // Only 19 is listed here, so error 1 from the missing table fails on the first call.
        calls = 0;
        Assert.Throws<PsqlException>(() => other.Database.CreateExecutionStrategy().Execute(() =>
        {
            calls++;
            return other.Blogs.ToList();
        }));
        Assert.Equal(1, calls);
    }
}
