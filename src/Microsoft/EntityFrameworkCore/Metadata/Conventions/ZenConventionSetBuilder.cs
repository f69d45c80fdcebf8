/*
 * Builds the ZEN convention set from the relational defaults. The strategy convention is added
 * twice: once at model initialization, so the model-wide identity strategy exists before
 * properties are configured, and once at the front of finalization. One ZEN value-generation
 * instance replaces the relational one on annotation, primary-key and foreign-key events.
 */
using Bradenex.EntityFrameworkCore.Zen.Infrastructure.Internal;
using Microsoft.EntityFrameworkCore.Metadata.Conventions.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;

namespace Microsoft.EntityFrameworkCore.Metadata.Conventions;

/// <summary>
///     Helper class for building a <see cref="ConventionSet" /> for ZEN.
/// </summary>
public class ZenConventionSetBuilder : RelationalConventionSetBuilder
{
    private readonly ISqlGenerationHelper _sqlGenerationHelper;

    /// <summary>
    ///     Creates a new instance of the <see cref="ZenConventionSetBuilder" />.
    /// </summary>
    /// <param name="dependencies">Parameter object containing dependencies for this class.</param>
    /// <param name="relationalDependencies">The relational provider-specific dependencies.</param>
    /// <param name="sqlGenerationHelper"> The SQL generation helper to use.</param>
    public ZenConventionSetBuilder(
        [NotNull] ProviderConventionSetBuilderDependencies dependencies,
        [NotNull] RelationalConventionSetBuilderDependencies relationalDependencies,
        [NotNull] ISqlGenerationHelper sqlGenerationHelper)
        : base(dependencies, relationalDependencies)
    {
        _sqlGenerationHelper = sqlGenerationHelper;
    }

    /// <inheritdoc />
    public override ConventionSet CreateConventionSet()
    {
        var conventionSet = base.CreateConventionSet();

        // One-off Conventions
        var valueGenerationStrategyConvention =
            new ZenValueGenerationStrategyConvention(Dependencies, RelationalDependencies);
        conventionSet.ModelInitializedConventions.Add(valueGenerationStrategyConvention);
        // Records a 20-character identifier limit on the model, so relational naming conventions
        // shorten longer generated names.
        conventionSet.ModelInitializedConventions.Add(new RelationalMaxIdentifierLengthConvention(20, Dependencies, RelationalDependencies));

        // A single instance is shared by every event list below, so each event uses the same ZEN
        // rules for deciding ValueGenerated.
        ValueGenerationConvention newValueGenerationConvention = new ZenValueGenerationConvention(Dependencies, RelationalDependencies);
        // The cast fixes the convention type that ReplaceConvention looks for in this list.
        ReplaceConvention(conventionSet.EntityTypeAnnotationChangedConventions, (RelationalValueGenerationConvention)newValueGenerationConvention);
        ReplaceConvention(conventionSet.EntityTypePrimaryKeyChangedConventions, newValueGenerationConvention);
        ReplaceConvention(conventionSet.ForeignKeyAddedConventions, newValueGenerationConvention);
        ReplaceConvention(conventionSet.ForeignKeyRemovedConventions, newValueGenerationConvention);
        // Every finalizing convention implements IModelFinalizingConvention, so this inserts the
        // strategy convention ahead of all of them.
        ConventionSet.AddBefore(conventionSet.ModelFinalizingConventions, valueGenerationStrategyConvention, typeof(IModelFinalizingConvention));
        ReplaceConvention(conventionSet.PropertyAnnotationChangedConventions, (RelationalValueGenerationConvention)newValueGenerationConvention);

        return conventionSet;
    }
}
