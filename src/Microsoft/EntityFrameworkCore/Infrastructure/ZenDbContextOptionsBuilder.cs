using Bradenex.EntityFrameworkCore.Zen;
using Bradenex.EntityFrameworkCore.Zen.Infrastructure.Internal;
using Microsoft.EntityFrameworkCore.Storage;

namespace Microsoft.EntityFrameworkCore.Infrastructure;

/// <summary>
///     Allows ZEN-specific configuration to be performed on <see cref="DbContextOptions" />.
/// </summary>
public class ZenDbContextOptionsBuilder : RelationalDbContextOptionsBuilder<ZenDbContextOptionsBuilder,
    ZenOptionsExtension>
{
    /// <summary>
    ///     Creates a new instance of this options builder.
    /// </summary>
    /// <param name="optionsBuilder"> The options builder to be configured. </param>
    public ZenDbContextOptionsBuilder([NotNull] DbContextOptionsBuilder optionsBuilder)
        : base(optionsBuilder)
    {
    }

    /// <summary>
    ///     Configures the context to use a <see cref="IExecutionStrategy" /> that retries on failure.
    /// </summary>
    /// <remarks>
    ///     When this option is used, methods that execute operations immediately against the database should not be used. This means
    ///     that
    ///     methods that do not save changes, such as creating LINQ queries, can be used without restriction, but methods such as
    ///     <see
    ///         cref="DbContext.SaveChanges()" />
    ///     will result in an exception.
    /// </remarks>
    /// <returns> The same builder instance. </returns>
    public virtual ZenDbContextOptionsBuilder EnableRetryOnFailure()
        => ExecutionStrategy(c => new ZenRetryingExecutionStrategy(c));

    /// <summary>
    ///     Configures the context to use a <see cref="IExecutionStrategy" /> that retries on failure.
    /// </summary>
    /// <remarks>
    ///     When this option is used, methods that execute operations immediately against the database should not be used. This means
    ///     that
    ///     methods that do not save changes, such as creating LINQ queries, can be used without restriction, but methods such as
    ///     <see cref="DbContext.SaveChanges()" />
    ///     will result in an exception.
    /// </remarks>
    /// <param name="maxRetryCount">The maximum number of retry attempts.</param>
    /// <returns> The same builder instance. </returns>
    public virtual ZenDbContextOptionsBuilder EnableRetryOnFailure(int maxRetryCount)
        => ExecutionStrategy(c => new ZenRetryingExecutionStrategy(c, maxRetryCount));

    /// <summary>
    ///     Configures the context to use a <see cref="IExecutionStrategy" /> that retries on failure.
    /// </summary>
    /// <remarks>
    ///     When this option is used, methods that execute operations immediately against the database should not be used. This means
    ///     that
    ///     methods that do not save changes, such as creating LINQ queries, can be used without restriction, but methods such as
    ///     <see cref="DbContext.SaveChanges()" />
    ///     will result in an exception.
    /// </remarks>
    /// <param name="errorNumbersToAdd">A collection of ZEN error numbers that should be considered transient.</param>
    /// <returns> The same builder instance. </returns>
    public virtual ZenDbContextOptionsBuilder EnableRetryOnFailure(ICollection<int> errorNumbersToAdd)
        => ExecutionStrategy(c => new ZenRetryingExecutionStrategy(c, errorNumbersToAdd));

    /// <summary>
    ///     Configures the context to use a <see cref="IExecutionStrategy" /> that retries on failure.
    /// </summary>
    /// <remarks>
    ///     When this option is used, methods that execute operations immediately against the database should not be used. This means
    ///     that
    ///     methods that do not save changes, such as creating LINQ queries, can be used without restriction, but methods such as
    ///     <see cref="DbContext.SaveChanges()" />
    ///     will result in an exception.
    /// </remarks>
    /// <param name="maxRetryCount">The maximum number of retry attempts.</param>
    /// <param name="maxRetryDelay">The maximum delay between retries.</param>
    /// <param name="errorNumbersToAdd">A collection of ZEN error numbers that should be considered transient.</param>
    /// <returns> The same builder instance. </returns>
    public virtual ZenDbContextOptionsBuilder EnableRetryOnFailure(
        int maxRetryCount,
        TimeSpan maxRetryDelay,
        [CanBeNull] IEnumerable<int>? errorNumbersToAdd)
        => ExecutionStrategy(c => new ZenRetryingExecutionStrategy(c, maxRetryCount, maxRetryDelay, errorNumbersToAdd));
}
