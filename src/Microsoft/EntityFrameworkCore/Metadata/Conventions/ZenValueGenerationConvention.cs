using Bradenex.EntityFrameworkCore.Zen.Internal;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Metadata.Conventions.Infrastructure;

namespace Microsoft.EntityFrameworkCore.Metadata.Conventions;

/// <summary>
///     A convention that configures the <see cref="ValueGenerated" /> for primary key properties
///     based on the <see cref="ZenValueGenerationStrategy" />
/// </summary>
public class ZenValueGenerationConvention : RelationalValueGenerationConvention
{
    /// <summary>
    ///     Creates a new instance of <see cref="ZenValueGenerationConvention" />.
    /// </summary>
    /// <param name="dependencies">Parameter object containing dependencies for this convention.</param>
    /// <param name="relationalDependencies">Parameter object containing dependencies for this convention.</param>
    public ZenValueGenerationConvention(
        [NotNull] ProviderConventionSetBuilderDependencies dependencies,
        [NotNull] RelationalConventionSetBuilderDependencies relationalDependencies)
        : base(dependencies, relationalDependencies)
    {
    }

    /// <inheritdoc />
    public override void ProcessPropertyAnnotationChanged(
        IConventionPropertyBuilder propertyBuilder,
        string name,
        IConventionAnnotation? annotation,
        IConventionAnnotation? oldAnnotation,
        IConventionContext<IConventionAnnotation> context)
    {
        // A change to the strategy annotation recomputes ValueGenerated from the property's
        // current metadata, so setting or removing the strategy is reflected in on-add generation.
        if (name == "Zen:ValueGenerationStrategy")
        {
            propertyBuilder.ValueGenerated(GetValueGenerated(propertyBuilder.Metadata));
        }
        else
        {
            // All other annotation names keep the relational handling.
            base.ProcessPropertyAnnotationChanged(propertyBuilder, name, annotation, oldAnnotation, context);
        }
    }
}
