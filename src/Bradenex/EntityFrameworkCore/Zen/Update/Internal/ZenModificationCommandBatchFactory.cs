using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore.Update;

namespace Bradenex.EntityFrameworkCore.Zen.Update.Internal
{
    /// <summary>
    /// One modification command a batch: Zen runs each command, with its SELECT, on its own.
    /// </summary>
    public class ZenModificationCommandBatchFactory : IModificationCommandBatchFactory
    {
        public ZenModificationCommandBatchFactory([NotNull] ModificationCommandBatchFactoryDependencies dependencies)
            => Dependencies = dependencies;

        protected virtual ModificationCommandBatchFactoryDependencies Dependencies { get; }

        public virtual ModificationCommandBatch Create()
            => new SingularModificationCommandBatch(Dependencies);
    }
}
