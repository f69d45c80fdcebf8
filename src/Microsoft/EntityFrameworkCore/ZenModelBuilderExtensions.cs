/*
 * Sets the value generation strategy annotation on the whole model. The fluent path writes
 * IdentityColumn with no precedence check. The convention path writes only if
 * CanSetValueGenerationStrategy allows it.
 */
using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Utilities;

namespace Microsoft.EntityFrameworkCore;

public static class ZenModelBuilderExtensions
{
    public static ModelBuilder UseIdentityColumns([NotNull] this ModelBuilder modelBuilder)
    {
        Check.NotNull(modelBuilder, nameof(modelBuilder));

        modelBuilder.Model.SetValueGenerationStrategy(ZenValueGenerationStrategy.IdentityColumn);

        return modelBuilder;
    }

    /// <summary>
    /// Returns null instead of the builder when a higher-precedence setting already holds a
    /// different value, which lets convention code detect that its change was refused.
    /// </summary>
    public static IConventionModelBuilder? HasValueGenerationStrategy(
            [NotNull] this IConventionModelBuilder modelBuilder,
            ZenValueGenerationStrategy? valueGenerationStrategy,
            bool fromDataAnnotation = false)
    {
        if (modelBuilder.CanSetValueGenerationStrategy(valueGenerationStrategy, fromDataAnnotation))
        {
            modelBuilder.Metadata.SetValueGenerationStrategy(valueGenerationStrategy, fromDataAnnotation);
            return modelBuilder;
        }

        return null;
    }

    public static bool CanSetValueGenerationStrategy(
        [NotNull] this IConventionModelBuilder modelBuilder,
        ZenValueGenerationStrategy? valueGenerationStrategy,
        bool fromDataAnnotation = false)
    {
        Check.NotNull(modelBuilder, nameof(modelBuilder));

        // Passing null asks whether the annotation may be removed at this precedence.
        return modelBuilder.CanSetAnnotation(
            "Zen:ValueGenerationStrategy", valueGenerationStrategy, fromDataAnnotation);
    }
}
