/*
 * Reads and writes the partial and not-modifiable index flags as nullable booleans kept in index
 * annotations. The setters go through SetOrRemoveAnnotation, so a null value deletes the
 * annotation and the matching getter then yields null. The convention overloads also record
 * whether the value came from a data annotation, which the GetIs...ConfigurationSource methods
 * report back, or null when the annotation is absent.
 */
using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Microsoft.EntityFrameworkCore;

public static class ZenIndexExtensions
{
    public static bool? IsPartial(
      [NotNull] this IMutableIndex index)
        => (bool?)index["Zen:Partial"];

    public static void SetIsPartial(
        [NotNull] this IMutableIndex index,
        bool? value)
       => index.SetOrRemoveAnnotation("Zen:Partial", value);

    public static void SetIsPartial(
       [NotNull] this IConventionIndex index,
       bool? value,
       bool fromDataAnnotation = false)
      => index.SetOrRemoveAnnotation("Zen:Partial", value, fromDataAnnotation);

    public static ConfigurationSource? GetIsPartialConfigurationSource(
        [NotNull] this IConventionIndex index)
        => index.FindAnnotation("Zen:Partial")?.GetConfigurationSource();

    /// <summary>
    /// Null means the flag was never set, which is distinct from an explicit false.
    /// </summary>
    public static bool? IsNotModifiable(
          [NotNull] this IMutableIndex index)
        => (bool?)index["Zen:Not Modifiable"];

    public static void SetIsNonModfiable(
        [NotNull] this IMutableIndex index,
        bool? value)
       => index.SetOrRemoveAnnotation("Zen:Not Modifiable", value);

    public static void SetIsNonModfiable(
       [NotNull] this IConventionIndex index,
       bool? value,
       bool fromDataAnnotation = false)
      => index.SetOrRemoveAnnotation("Zen:Not Modifiable", value, fromDataAnnotation);

    public static ConfigurationSource? GetIsNotModifiableConfigurationSource(
        [NotNull] this IConventionIndex index)
        => index.FindAnnotation("Zen:Not Modifiable")?.GetConfigurationSource();
}
