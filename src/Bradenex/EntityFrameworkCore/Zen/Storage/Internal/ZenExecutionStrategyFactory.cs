/*
 * Makes EF Core fall back to ZenExecutionStrategy as the default strategy whenever no other
 * execution strategy is configured.
 */
using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore.Storage;

namespace Bradenex.EntityFrameworkCore.Zen.Storage.Internal
{
    public class ZenExecutionStrategyFactory : RelationalExecutionStrategyFactory
    {
        public ZenExecutionStrategyFactory([NotNull] ExecutionStrategyDependencies dependencies) : base(dependencies)
        {
        }

        protected override IExecutionStrategy CreateDefaultStrategy(ExecutionStrategyDependencies dependencies)
            => new ZenExecutionStrategy(dependencies);
    }
}
