/*
 * Gives fluent and convention index builders two boolean switches, partial and not-modifiable,
 * each stored as an annotation on the index through the setters in ZenIndexExtensions. The fluent
 * overloads write without any check and return the same builder for chaining. The convention
 * overloads first ask the matching CanSet method whether the annotation's configuration source
 * allows the change, and return null when it does not. Each key string here must match the one in
 * ZenIndexExtensions exactly, including the space in the not-modifiable key.
 */
using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Utilities;

namespace Microsoft.EntityFrameworkCore;

public static class ZenIndexBuilderExtensions
{
    public static IndexBuilder IsPartial(
    [NotNull] this IndexBuilder indexBuilder,
    bool partial = true)
    {
        Check.NotNull(indexBuilder, nameof(indexBuilder));

        indexBuilder.Metadata.SetIsPartial(partial);

        return indexBuilder;
    }

    /// <summary>
    /// The cast back is valid because the non-generic overload returns the very instance it was
    /// given.
    /// </summary>
    public static IndexBuilder<TEntity> IsPartial<TEntity>(
        [NotNull] this IndexBuilder<TEntity> indexBuilder,
        bool partial = true)
        => (IndexBuilder<TEntity>)IsPartial((IndexBuilder)indexBuilder, partial);

    public static IConventionIndexBuilder? IsPartial(
        [NotNull] this IConventionIndexBuilder indexBuilder,
        bool? partial,
        bool fromDataAnnotation = false)
    {
        // No null check is needed here, because CanSetIsPartial runs Check.NotNull before the
        // metadata is touched.
        if (indexBuilder.CanSetIsPartial(partial, fromDataAnnotation))
        {
            indexBuilder.Metadata.SetIsPartial(partial, fromDataAnnotation);
            return indexBuilder;
        }

        return null;
    }

    public static bool CanSetIsPartial(
        [NotNull] this IConventionIndexBuilder indexBuilder,
        bool? partial,
        bool fromDataAnnotation = false)
    {
        Check.NotNull(indexBuilder, nameof(indexBuilder));

        // With fromDataAnnotation false the request counts as convention-level, so a value already
        // set explicitly and differing from partial makes this return false.
        return indexBuilder.CanSetAnnotation("Zen:Partial", partial, fromDataAnnotation);
    }


    public static IndexBuilder IsNotModifiable(
            [NotNull] this IndexBuilder indexBuilder,
            bool isNotmodifiable = true)
    {
        Check.NotNull(indexBuilder, nameof(indexBuilder));
        indexBuilder.Metadata.SetIsNonModfiable(isNotmodifiable);

        return indexBuilder;
    }

    public static IndexBuilder<TEntity> IsNotModifiable<TEntity>(
        [NotNull] this IndexBuilder<TEntity> indexBuilder,
        bool isNotModifiable = true)
        => (IndexBuilder<TEntity>)IsNotModifiable((IndexBuilder)indexBuilder, isNotModifiable);

    public static IConventionIndexBuilder? IsNotModifiable(
        [NotNull] this IConventionIndexBuilder indexBuilder,
        bool? notModifiable,
        bool fromDataAnnotation = false)
    {
        if (indexBuilder.CanSetIsModfiable(notModifiable, fromDataAnnotation))
        {
            indexBuilder.Metadata.SetIsNonModfiable(notModifiable, fromDataAnnotation);
            return indexBuilder;
        }

        return null;
    }

    public static bool CanSetIsModfiable(
        [NotNull] this IConventionIndexBuilder indexBuilder,
        bool? notModifiable,
        bool fromDataAnnotation = false)
    {
        Check.NotNull(indexBuilder, nameof(indexBuilder));

        return indexBuilder.CanSetAnnotation("Zen:Not Modifiable", notModifiable, fromDataAnnotation);
    }
}
