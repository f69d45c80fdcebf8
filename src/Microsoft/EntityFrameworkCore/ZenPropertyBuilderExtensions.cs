/*
 * Sets the value generation strategy on single properties, mirroring the model-level builder
 * extensions but adding a test that the property's type can take generated values. The fluent
 * overloads write IdentityColumn directly, with no compatibility or precedence check. The
 * convention overloads combine the type test with the annotation's configuration-source test and
 * report refusal by returning null or false.
 */
using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Utilities;

namespace Microsoft.EntityFrameworkCore;

public static class ZenPropertyBuilderExtensions
{
    public static PropertyBuilder UseIdentityColumn([NotNull] this PropertyBuilder propertyBuilder)

    {
        Check.NotNull(propertyBuilder, nameof(propertyBuilder));

        propertyBuilder.Metadata.SetValueGenerationStrategy(ZenValueGenerationStrategy.IdentityColumn);

        return propertyBuilder;
    }

    /// <summary>
    /// The cast is valid because the non-generic overload returns the builder it was passed.
    /// </summary>
    public static PropertyBuilder<TProperty> UseIdentityColumn<TProperty>(
       [NotNull] this PropertyBuilder<TProperty> propertyBuilder)
        => (PropertyBuilder<TProperty>)UseIdentityColumn((PropertyBuilder)propertyBuilder);

    public static IConventionPropertyBuilder? HasValueGenerationStrategy(
        [NotNull] this IConventionPropertyBuilder propertyBuilder,
        ZenValueGenerationStrategy? valueGenerationStrategy,
        bool fromDataAnnotation = false)
    {
        // The setter's own type check: only IdentityColumn needs a compatible property, so None
        // still reaches a key whose converter hides it from identity.
        if ((valueGenerationStrategy != ZenValueGenerationStrategy.IdentityColumn
             || propertyBuilder.Metadata.IsCompatibleWithValueGeneration())
            && propertyBuilder.CanSetAnnotation(
                "Zen:ValueGenerationStrategy", valueGenerationStrategy, fromDataAnnotation))
        {
            // Reached only after both the type test and the precedence test pass, so the
            // annotation is written with its configuration source recorded.
            propertyBuilder.Metadata.SetValueGenerationStrategy(valueGenerationStrategy, fromDataAnnotation);
            return propertyBuilder;
        }

        // Null when the property's type or the annotation's precedence forbids the change.
        return null;
    }

    /// <summary>
    /// Here every non-null strategy, None included, needs a compatible property. Only null, which
    /// removes the annotation, skips the type test.
    /// </summary>
    public static bool CanSetValueGenerationStrategy(
        [NotNull] this IConventionPropertyBuilder propertyBuilder,
        ZenValueGenerationStrategy? valueGenerationStrategy,
        bool fromDataAnnotation = false)
    {
        Check.NotNull(propertyBuilder, nameof(propertyBuilder));

        return (!valueGenerationStrategy.HasValue
                || propertyBuilder.Metadata.IsCompatibleWithValueGeneration())
            && propertyBuilder.CanSetAnnotation(
                "Zen:ValueGenerationStrategy", valueGenerationStrategy, fromDataAnnotation);
    }
}
