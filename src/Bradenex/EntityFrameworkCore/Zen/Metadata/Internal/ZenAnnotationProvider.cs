/*
 * Copies Zen-specific annotations from the model onto the relational table model used by
 * migrations, and does so only at design time, so the runtime model carries none of them. Column
 * annotations come from the properties mapped to the column. Index annotations come from the first
 * model index behind a table index. ZenMigrationsSqlGenerator reads the same three annotation
 * names when it writes DDL.
 */
using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Bradenex.EntityFrameworkCore.Zen.Metadata.Internal
{
    /// <summary>
    /// Hands the Zen annotations to migrations: the value generation strategy on each column, and
    /// "Zen:Partial" and "Zen:Not Modifiable" on each index.
    /// </summary>
    public class ZenAnnotationProvider : RelationalAnnotationProvider
    {
        public ZenAnnotationProvider([NotNull] RelationalAnnotationProviderDependencies dependencies)
            : base(dependencies)
        {
        }

        public override IEnumerable<IAnnotation> For(IColumn column, bool designTime)
        {
            // At runtime nothing is emitted, so these annotations exist only in migration
            // snapshots and operations.
            if (!designTime)
            {
                yield break;
            }

            var table = StoreObjectIdentifier.Table(column.Table.Name, column.Table.Schema);
            // A column can be shared by several properties, so any single mapping with
            // IdentityColumn marks it. The strategy is looked up for this specific table, because
            // it can differ per table.
            if (column.PropertyMappings.Any(m => m.Property.GetValueGenerationStrategy(table) == ZenValueGenerationStrategy.IdentityColumn))
            {
                yield return new Annotation("Zen:ValueGenerationStrategy", ZenValueGenerationStrategy.IdentityColumn);
            }
        }

        public override IEnumerable<IAnnotation> For(ITableIndex index, bool designTime)
        {
            if (!designTime)
            {
                yield break;
            }

            // First() requires at least one mapped index. When several model indexes share this
            // table index, only the first one's annotations count.
            var modelIndex = index.MappedIndexes.First();

            // The pattern skips a missing annotation or a non-bool value, but an explicit false is
            // still passed on.
            if (modelIndex["Zen:Partial"] is bool partial)
            {
                yield return new Annotation("Zen:Partial", partial);
            }

            if (modelIndex["Zen:Not Modifiable"] is bool notModifiable)
            {
                yield return new Annotation("Zen:Not Modifiable", notModifiable);
            }
        }
    }
}
