/*
 * Runs each operation exactly once with the current DbContext and gives no retries. When the
 * thrown exception, or one it wraps, is flagged by ZenTransientExceptionDetector, it is rethrown
 * as an InvalidOperationException with the original as its inner exception. Any other exception
 * propagates unchanged, and verifySucceeded is never invoked.
 */
using Bradenex.EntityFrameworkCore.Zen.Internal;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace Bradenex.EntityFrameworkCore.Zen.Storage.Internal
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using JetBrains.Annotations;

    public class ZenExecutionStrategy : IExecutionStrategy
    {
        private ExecutionStrategyDependencies Dependencies { get; }

        public ZenExecutionStrategy([NotNull] ExecutionStrategyDependencies dependencies)
        {
            Dependencies = dependencies;
        }

        /// <summary>
        /// Reporting false tells EF no retries happen, so user-started transactions need no
        /// wrapping in this strategy.
        /// </summary>
        public virtual bool RetriesOnFailure => false;

        public virtual TResult Execute<TState, TResult>(
            TState state,
            Func<DbContext, TState, TResult> operation,
            Func<DbContext, TState, ExecutionResult<TResult>> verifySucceeded)
        {
            try
            {
                return operation(Dependencies.CurrentContext.Context, state);
            }
            catch (Exception ex) when (ExecutionStrategy.CallOnWrappedException(ex, ZenTransientExceptionDetector.ShouldRetryOn))
            {
                // Wrapping marks the failure as transient for callers, while the inner exception
                // keeps the driver's details.
                throw new InvalidOperationException(ZenStrings.TransientExceptionDetected, ex);
            }
        }

        public virtual async Task<TResult> ExecuteAsync<TState, TResult>(
            TState state,
            Func<DbContext, TState, CancellationToken, Task<TResult>> operation,
            Func<DbContext, TState, CancellationToken, Task<ExecutionResult<TResult>>> verifySucceeded,
            CancellationToken cancellationToken)
        {
            try
            {
                // The token reaches only the operation; this method itself does no cancellation
                // checks.
                return await operation(Dependencies.CurrentContext.Context, state, cancellationToken);
            }
            catch (Exception ex) when (ExecutionStrategy.CallOnWrappedException(ex, ZenTransientExceptionDetector.ShouldRetryOn))
            {
                throw new InvalidOperationException(ZenStrings.TransientExceptionDetected, ex);
            }
        }
    }
}
