using System.Reflection;
using Bradenex.EntityFrameworkCore.Zen.Infrastructure.Internal;

namespace Microsoft.EntityFrameworkCore.Migrations;

/// <summary>
///     Zen-specific extension methods for <see cref="MigrationBuilder" />.
/// </summary>
public static class ZenMigrationBuilderExtensions
{
    /// <summary>
    ///     Checks whether or not the currently active provider is ZEN.
    /// </summary>
    /// <param name="migrationBuilder">The migration builder.</param>
    /// <returns>If the provider is Zen.</returns>
    public static bool IsZen([NotNull] this MigrationBuilder migrationBuilder)
        => string.Equals(
            migrationBuilder.ActiveProvider,
            typeof(ZenOptionsExtension).GetTypeInfo().Assembly.GetName().Name,
            StringComparison.Ordinal);
}
