using Bradenex.EntityFrameworkCore.Zen.Storage.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Pervasive.Data.SqlClient;

namespace Microsoft.EntityFrameworkCore;

/// <summary>
///     An <see cref="IExecutionStrategy" /> for ZEN.
///     Retries if the server returns a ZEN-specific exception.
/// </summary>
public class ZenRetryingExecutionStrategy : ExecutionStrategy
{
    /// <summary>
    /// Null when no extra numbers were given, so only the transient detector decides. The shorter
    /// constructors pass null along with DefaultMaxRetryCount and DefaultMaxDelay.
    /// </summary>
    private readonly HashSet<int>? _additionalErrorNumbers;

    /// <summary>
    ///     Creates a new instance of <see cref="ZenRetryingExecutionStrategy" />
    ///     with default settings.
    /// </summary>
    /// <param name="context">The context to use.</param>
    public ZenRetryingExecutionStrategy(
        [NotNull] DbContext context)
        : this(context, DefaultMaxRetryCount)
    {
    }

    /// <summary>
    ///     Creates a new instance of <see cref="ZenRetryingExecutionStrategy" /> for use by database providers.
    /// </summary>
    /// <param name="dependencies">Parameter object containing dependencies for this execution strategy.</param>
    public ZenRetryingExecutionStrategy(
        [NotNull] ExecutionStrategyDependencies dependencies)
        : this(dependencies, DefaultMaxRetryCount)
    {
    }

    /// <summary>
    ///     Creates a new instance of <see cref="ZenRetryingExecutionStrategy" />.
    /// </summary>
    /// <param name="context">The context to use.</param>
    /// <param name="maxRetryCount">The maximum number of retry attempts.</param>
    public ZenRetryingExecutionStrategy(
        [NotNull] DbContext context,
        int maxRetryCount)
        : this(context, maxRetryCount, DefaultMaxDelay, null)
    {
    }

    /// <summary>
    ///     Creates a new instance of <see cref="ZenRetryingExecutionStrategy" /> for use by database providers.
    /// </summary>
    /// <param name="dependencies">Parameter object containing dependencies for this execution strategy.</param>
    /// <param name="maxRetryCount">The maximum number of retry attempts.</param>
    public ZenRetryingExecutionStrategy(
        [NotNull] ExecutionStrategyDependencies dependencies,
        int maxRetryCount)
        : this(dependencies, maxRetryCount, DefaultMaxDelay, null)
    {
    }


    /// <summary>
    ///     Creates a new instance of <see cref="ZenRetryingExecutionStrategy" /> for use by database providers.
    /// </summary>
    /// <param name="dependencies">Parameter object containing dependencies for this execution strategy.</param>
    /// <param name="errorNumbersToAdd">Additional SQL error numbers that should be considered transient.</param>
    public ZenRetryingExecutionStrategy(
        ExecutionStrategyDependencies dependencies,
        IEnumerable<int> errorNumbersToAdd)
        : this(dependencies, DefaultMaxRetryCount, DefaultMaxDelay, errorNumbersToAdd)
    {
    }

    /// <summary>
    ///     Creates a new instance of <see cref="ZenRetryingExecutionStrategy" />.
    /// </summary>
    /// <param name="context">The context to use.</param>
    /// <param name="maxRetryCount">The maximum number of retry attempts.</param>
    /// <param name="maxRetryDelay">The maximum delay between retries.</param>
    /// <param name="errorNumbersToAdd">Additional SQL error numbers that should be considered transient.</param>
    public ZenRetryingExecutionStrategy(
        [NotNull] DbContext context,
        int maxRetryCount,
        TimeSpan maxRetryDelay,
        [CanBeNull] IEnumerable<int>? errorNumbersToAdd)
        : base(context, maxRetryCount, maxRetryDelay)
    {
        // ToHashSet builds a new set, so duplicates collapse and later changes to the caller's
        // collection have no effect. A null argument stays null.
        _additionalErrorNumbers = errorNumbersToAdd?.ToHashSet();
    }

    /// <summary>
    ///     Creates a new instance of <see cref="ZenRetryingExecutionStrategy" /> for use by database providers.
    /// </summary>
    /// <param name="dependencies">Parameter object containing dependencies for this execution strategy.</param>
    /// <param name="maxRetryCount">The maximum number of retry attempts.</param>
    /// <param name="maxRetryDelay">The maximum delay between retries.</param>
    /// <param name="errorNumbersToAdd">Additional SQL error numbers that should be considered transient.</param>
    public ZenRetryingExecutionStrategy(
        [NotNull] ExecutionStrategyDependencies dependencies,
        int maxRetryCount,
        TimeSpan maxRetryDelay,
        [CanBeNull] IEnumerable<int>? errorNumbersToAdd)
        : base(dependencies, maxRetryCount, maxRetryDelay)
    {
        _additionalErrorNumbers = errorNumbersToAdd?.ToHashSet();
    }

    /// <summary>
    ///     Determines whether the specified exception represents a transient failure that can be compensated by a retry.
    /// </summary>
    /// <param name="exception">The exception object to be verified.</param>
    /// <returns><see langword="true" /> if the specified exception is considered transient; otherwise, <see langword="false" />.</returns>
    protected override bool ShouldRetryOn(Exception exception)
    {
        // Extra numbers are checked first, and any single matching error in the collection is
        // enough to retry. For example, with extra numbers {49920}, an exception whose errors
        // include number 49920 is retried even if the detector would not retry it.
        if (_additionalErrorNumbers != null
            && exception is PsqlException sqlException)
        {
            foreach (PsqlError error in sqlException.Errors)
            {
                if (_additionalErrorNumbers.Contains(error.Number))
                {
                    return true;
                }
            }
        }

        // The extra numbers can only add retries. Anything that is not matched is still judged by
        // the built-in detector.
        return ZenTransientExceptionDetector.ShouldRetryOn(exception);
    }
}
