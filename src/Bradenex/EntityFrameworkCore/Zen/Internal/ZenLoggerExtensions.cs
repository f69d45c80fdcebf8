/*
 * Writes the provider's diagnostic events: a model-validation warning about a decimal property,
 * and debug events for the tables, columns, keys and indexes found while scaffolding a Zen
 * database. Each method fetches its event definition from ZenResources for the logger it is given.
 * It writes the message only when ShouldLog reports that the event's level and ID are enabled.
 * Only the decimal warning also builds event data for LogTo and DiagnosticListener subscribers.
 * The scaffolding events go to the ILogger alone.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.Extensions.Logging;

namespace Bradenex.EntityFrameworkCore.Zen.Internal;

/// <summary>
/// Logs the Zen events, each through its ZenResources definition.
/// </summary>
public static class ZenLoggerExtensions
{
    /// <summary>
    /// The message takes two arguments in this order: the property's name, then its declaring
    /// type's display name (for example Price and Product).
    /// </summary>
    public static void DecimalTypeDefaultWarning(
        [NotNull] this IDiagnosticsLogger<DbLoggerCategory.Model.Validation> diagnostics,
        [NotNull] IProperty property)
    {
        var definition = ZenResources.LogDefaultDecimalTypeColumn(diagnostics);

        if (diagnostics.ShouldLog(definition))
        {
            definition.Log(diagnostics, property.Name, property.DeclaringType.DisplayName());
        }

        // The event data reaches LogTo and the diagnostic listeners.
        if (diagnostics.NeedsEventData(definition, out var diagnosticSourceEnabled, out var simpleLogEnabled))
        {
            // Passing DecimalTypeDefaultWarning as the message generator lets a listener build the
            // text from the event data later. It uses the same two arguments, in the same order,
            // as the direct Log call above.
            var eventData = new PropertyEventData(definition, DecimalTypeDefaultWarning, property);

            diagnostics.DispatchEventData(definition, eventData, diagnosticSourceEnabled, simpleLogEnabled);
        }
    }

    /// <summary>
    /// The casts hold because this private generator is only paired with the definition and
    /// PropertyEventData built in the method above. The definition has to be the two-string kind,
    /// or GenerateMessage's arguments no longer fit.
    /// </summary>
    private static string DecimalTypeDefaultWarning(EventDefinitionBase definition, EventData payload)
    {
        var d = (EventDefinition<string, string>)definition;
        var p = (PropertyEventData)payload;

        return d.GenerateMessage(p.Property.Name, p.Property.DeclaringType.DisplayName());
    }

    /// <summary>
    /// Called once per column read from the catalog; precision and scale arrive as int and short,
    /// and defaultValue may be null.
    /// </summary>
    public static void ColumnFound(
        [NotNull] this IDiagnosticsLogger<DbLoggerCategory.Scaffolding> diagnostics,
        [NotNull] string tableName,
        [NotNull] string columnName,
        int ordinal,
        [NotNull] string dataTypeName,
        int maxLength,
        int precision,
        short scale,
        bool nullable,
        bool identity,
        [CanBeNull] string defaultValue)
    {
        var definition = ZenResources.LogFoundColumn(diagnostics);

        if (diagnostics.ShouldLog(definition))
        {
            // All ten values go straight to LogDebug through a callback rather than as typed
            // definition arguments. They fill MessageFormat's placeholders by position, so any
            // change to their order must match the resource string. The level is always Debug,
            // whatever the definition says.
            definition.Log(
                diagnostics,
                l => l.LogDebug(
                    definition.EventId,
                    null,
                    definition.MessageFormat,
                    tableName,
                    columnName,
                    ordinal,
                    dataTypeName,
                    maxLength,
                    precision,
                    scale,
                    nullable,
                    identity,
                    defaultValue));
        }
    }

    /// <summary>
    /// The four strings fill the message in this order: key name, dependent table, principal table,
    /// delete action.
    /// </summary>
    public static void ForeignKeyFound(
        [NotNull] this IDiagnosticsLogger<DbLoggerCategory.Scaffolding> diagnostics,
        [NotNull] string foreignKeyName,
        [NotNull] string tableName,
        [NotNull] string principalTableName,
        [NotNull] string deleteAction)
    {
        var definition = ZenResources.LogFoundForeignKey(diagnostics);

        if (diagnostics.ShouldLog(definition))
        {
            definition.Log(diagnostics, foreignKeyName, tableName, principalTableName, deleteAction);
        }
    }

    /// <summary>
    /// Logs one table found during scaffolding; its only argument is the table name.
    /// </summary>
    public static void TableFound(
        [NotNull] this IDiagnosticsLogger<DbLoggerCategory.Scaffolding> diagnostics,
        [NotNull] string tableName)
    {
        var definition = ZenResources.LogFoundTable(diagnostics);

        if (diagnostics.ShouldLog(definition))
        {
            definition.Log(diagnostics, tableName);
        }
    }

    /// <summary>
    /// unique is a plain bool formatted into the message alongside the index and table names.
    /// </summary>
    public static void IndexFound(
        [NotNull] this IDiagnosticsLogger<DbLoggerCategory.Scaffolding> diagnostics,
        [NotNull] string indexName,
        [NotNull] string tableName,
        bool unique)
    {
        var definition = ZenResources.LogFoundIndex(diagnostics);

        if (diagnostics.ShouldLog(definition))
        {
            definition.Log(diagnostics, indexName, tableName, unique);
        }
    }

    /// <summary>
    /// The key name comes first and the table name second, matching the definition's argument
    /// order.
    /// </summary>
    public static void PrimaryKeyFound(
        [NotNull] this IDiagnosticsLogger<DbLoggerCategory.Scaffolding> diagnostics,
        [NotNull] string primaryKeyName,
        [NotNull] string tableName)
    {
        var definition = ZenResources.LogFoundPrimaryKey(diagnostics);

        if (diagnostics.ShouldLog(definition))
        {
            definition.Log(diagnostics, primaryKeyName, tableName);
        }
    }
}
