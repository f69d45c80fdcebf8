using Bradenex.EntityFrameworkCore.Zen.Internal;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Microsoft.EntityFrameworkCore;

/// <summary>
///     ZEN-specific extension methods for <see cref="IProperty" />.
/// </summary>
public static class ZenPropertyExtensions
{
    /// <summary>
    ///     Returns the strategy to use for the property, or <see cref="ZenValueGenerationStrategy.None" />
    ///         if none is set.
    /// </summary>
    /// <param name="property">The property.</param>
    /// <param name="storeObject">The identifier of the store object.</param>
    /// <returns>The strategy, or <see cref="ZenValueGenerationStrategy.None" /> if none is set.</returns>
    public static ZenValueGenerationStrategy GetValueGenerationStrategy(
        [NotNull] this IReadOnlyProperty property,
        in StoreObjectIdentifier storeObject)
    {
        // An explicitly set annotation always wins, before the shared-table, default-value and
        // model-default checks below.
        var annotation = property["Zen:ValueGenerationStrategy"];
        if (annotation != null)
        {
            return (ZenValueGenerationStrategy)annotation;
        }

        // When the table is shared with a principal, the column follows the root key property. It
        // gets IdentityColumn only if that root does, otherwise None.
        var sharedTablePrincipalPrimaryKeyProperty = property.FindSharedStoreObjectRootProperty(storeObject);
        if (sharedTablePrincipalPrimaryKeyProperty != null)
        {
            return sharedTablePrincipalPrimaryKeyProperty.GetValueGenerationStrategy(storeObject) ==
                   ZenValueGenerationStrategy.IdentityColumn
                ? ZenValueGenerationStrategy.IdentityColumn
                : ZenValueGenerationStrategy.None;
        }

        // Only properties generated on add, with no default value and no default SQL, may inherit
        // the model default. Any of these makes the result None.
        if (property.ValueGenerated != ValueGenerated.OnAdd
            || property.TryGetDefaultValue(out _)
            || property.GetDefaultValueSql(storeObject) != null)
        {
            return ZenValueGenerationStrategy.None;
        }

        // Falls back to the model-wide strategy, but only for integer CLR types without a value
        // converter.
        return property.DeclaringType.Model.GetValueGenerationStrategy() == ZenValueGenerationStrategy.IdentityColumn
               && IsCompatibleWithValueGeneration(property)
            ? ZenValueGenerationStrategy.IdentityColumn
            : ZenValueGenerationStrategy.None;
    }

    /// <summary>
    ///     Sets the strategy to use for the property.
    /// </summary>
    /// <param name="property">The property.</param>
    /// <param name="value">The strategy to use.</param>
    public static void SetValueGenerationStrategy(
        [NotNull] this IMutableProperty property,
        ZenValueGenerationStrategy? value)
    {
        CheckValueGenerationStrategy(property, value);

        property.SetOrRemoveAnnotation("Zen:ValueGenerationStrategy", value);
    }

    /// <summary>
    ///     Sets the strategy to use for the property.
    /// </summary>
    /// <param name="property">The property.</param>
    /// <param name="value">The strategy to use.</param>
    /// <param name="fromDataAnnotation">Indicates whether the configuration was specified using a data annotation.</param>
    public static void SetValueGenerationStrategy(
        [NotNull] this IConventionProperty property,
        ZenValueGenerationStrategy? value,
        bool fromDataAnnotation = false)
    {
        CheckValueGenerationStrategy(property, value);

        property.SetOrRemoveAnnotation("Zen:ValueGenerationStrategy", value, fromDataAnnotation);
    }

    /// <summary>
    ///     Gets the <see cref="ConfigurationSource" /> for the <see cref="ZenValueGenerationStrategy" />.
    /// </summary>
    /// <param name="property">The property.</param>
    /// <returns>The <see cref="ConfigurationSource" /> for the <see cref="ZenValueGenerationStrategy" />.</returns>
    public static ConfigurationSource? GetValueGenerationStrategyConfigurationSource(
        [NotNull] this IConventionProperty property)
        => property.FindAnnotation("Zen:ValueGenerationStrategy")?.GetConfigurationSource();

    private static void CheckValueGenerationStrategy(
        IReadOnlyProperty property,
        ZenValueGenerationStrategy? value)
    {
        // Null (removal) and None are never rejected. Only IdentityColumn is checked against the
        // property type.
        if (value.HasValue
            && value.Value == ZenValueGenerationStrategy.IdentityColumn
            && !IsCompatibleWithValueGeneration(property))
        {
            var clrType = property.ClrType;

            throw new ArgumentException(
                ZenStrings.IdentityBadType(property.Name, property.DeclaringType.DisplayName(), clrType.ShortDisplayName()));
        }
    }

    internal static bool IsCompatibleWithValueGeneration(
        [NotNull] this IReadOnlyProperty property)
    {
        if (!property.ClrType.IsInteger())
        {
            return false;
        }

        // Any converter rules identity out, whether it comes from the type mapping or from the
        // property itself.
        var converter = property.FindTypeMapping()?.Converter
                        ?? property.GetValueConverter();
        return converter == null;
    }
}
