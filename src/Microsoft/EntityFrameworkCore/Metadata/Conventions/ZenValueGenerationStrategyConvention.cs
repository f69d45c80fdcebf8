using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Metadata.Conventions.Infrastructure;

namespace Microsoft.EntityFrameworkCore.Metadata.Conventions;

/// <summary>
///     A convention that sets the <see cref="ZenValueGenerationStrategy" /> annotation
///     for each primary key in the model.
/// </summary>
public class ZenValueGenerationStrategyConvention : IModelInitializedConvention,
    IModelFinalizingConvention
{
    /// <summary>
    ///     Creates a new instance of <see cref="ZenValueGenerationStrategyConvention" />.
    /// </summary>
    /// <param name="dependencies">Parameter object containing dependencies for this convention.</param>
    /// <param name="relationalDependencies">Parameter object containing dependencies for this convention.</param>
    public ZenValueGenerationStrategyConvention(
        [NotNull] ProviderConventionSetBuilderDependencies dependencies,
        [NotNull] RelationalConventionSetBuilderDependencies relationalDependencies)
    {
        Dependencies = dependencies;
        RelationalDependencies = relationalDependencies;
    }

    /// <summary>
    ///     Relational provider-specific dependencies for this service.
    /// </summary>
    protected virtual ProviderConventionSetBuilderDependencies Dependencies { get; }

    /// <summary>
    ///     Relational provider-specific dependencies for this service.
    /// </summary>
    protected virtual RelationalConventionSetBuilderDependencies RelationalDependencies { get; }

    /// <inheritdoc />
    public virtual void ProcessModelInitialized(
        IConventionModelBuilder modelBuilder,
        IConventionContext<IConventionModelBuilder> context)
        => modelBuilder.HasValueGenerationStrategy(ZenValueGenerationStrategy.IdentityColumn);

    /// <inheritdoc />
    public virtual void ProcessModelFinalizing(
        IConventionModelBuilder modelBuilder,
        IConventionContext<IConventionModelBuilder> context)
    {
        // Writes each declared property's resolved strategy as an explicit annotation, so later
        // reads do not depend on the model-default fallback.
        foreach (var entityType in modelBuilder.Metadata.GetEntityTypes())
        {
            foreach (var property in entityType.GetDeclaredProperties())
            {
                // Null means the property is left unannotated. Entity types mapped to neither a
                // table nor a view are never annotated.
                ZenValueGenerationStrategy? newStrategy = null;

                // A table mapping takes precedence; the view is used only when no table name is
                // set.
                var table = entityType.GetTableName();
                if (table is not null)
                {
                    var storeObject = StoreObjectIdentifier.Table(table, entityType.GetSchema());
                    newStrategy = property.GetValueGenerationStrategy(storeObject);
                    // None is written only for on-add properties without defaults whose converter
                    // maps to an integer or decimal provider type; other properties stay unannotated.
                    if (newStrategy == ZenValueGenerationStrategy.None
                        && !IsStrategyNoneNeeded(property, storeObject))
                    {
                        newStrategy = null;
                    }
                }
                else
                {
                    var view = entityType.GetViewName();
                    if (view is not null)
                    {
                        var storeObject = StoreObjectIdentifier.View(view, entityType.GetSchema());
                        newStrategy = property.GetValueGenerationStrategy(storeObject);
                        if (newStrategy == ZenValueGenerationStrategy.None
                            && !IsStrategyNoneNeeded(property, storeObject))
                        {
                            newStrategy = null;
                        }
                    }
                }

                if (newStrategy != null)
                {
                    property.Builder.HasValueGenerationStrategy(newStrategy);
                }
            }
        }
    }

    /// <summary>
    /// Applies only to properties that would qualify for identity under the model default:
    /// generated on add, with no default, no default SQL and no computed SQL.
    /// </summary>
    private bool IsStrategyNoneNeeded(IReadOnlyProperty property, StoreObjectIdentifier storeObject)
    {
        if (property.ValueGenerated == ValueGenerated.OnAdd
            && !property.TryGetDefaultValue(storeObject, out _)
            && property.GetDefaultValueSql(storeObject) == null
            && property.GetComputedColumnSql(storeObject) == null
            && property.DeclaringType.Model.GetValueGenerationStrategy() == ZenValueGenerationStrategy.IdentityColumn)
        {
            // A converter configured on the property wins. Otherwise the converter comes from the
            // store-specific mapping, then from the general mapping.
            var converter = property.GetValueConverter();
            if (converter is null)
            {
                var typeMapping = property.FindRelationalTypeMapping(storeObject)
                                  ?? Dependencies.TypeMappingSource.FindMapping((IProperty)property);
                converter = typeMapping?.Converter;
            }

            // With no converter the result is false, so a property without one gets no None
            // annotation.
            var providerClrType = converter?.ProviderClrType.UnwrapNullableType();
            return providerClrType is not null
                   && (providerClrType.IsInteger() || providerClrType == typeof(decimal));
        }

        return false;
    }
}
