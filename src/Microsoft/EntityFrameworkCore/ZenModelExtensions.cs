/*
 * Stores the model's default value generation strategy as a nullable enum annotation. The getter
 * casts the raw annotation value and gives null when none is set, and setting null removes the
 * annotation.
 */
using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Microsoft.EntityFrameworkCore;

public static class ZenModelExtensions
{
    public static ZenValueGenerationStrategy? GetValueGenerationStrategy(
       [NotNull] this IReadOnlyModel model)
        => (ZenValueGenerationStrategy?)model["Zen:ValueGenerationStrategy"];

    public static void SetValueGenerationStrategy(
       [NotNull] this IMutableModel model,
       ZenValueGenerationStrategy? value)
        => model.SetOrRemoveAnnotation(
            "Zen:ValueGenerationStrategy", value);

    public static void SetValueGenerationStrategy(
        [NotNull] this IConventionModel model,
        ZenValueGenerationStrategy? value,
        bool fromDataAnnotation = false)
        => model.SetOrRemoveAnnotation(
            "Zen:ValueGenerationStrategy", value, fromDataAnnotation);

    /// <summary>
    /// Returns null when the annotation is absent; otherwise it returns the source that last set it
    /// (explicit, data annotation or convention).
    /// </summary>
    public static ConfigurationSource? GetValueGenerationStrategyConfigurationSource(
        [NotNull] this IConventionModel model)
        => model.FindAnnotation("Zen:ValueGenerationStrategy")?.GetConfigurationSource();
}
