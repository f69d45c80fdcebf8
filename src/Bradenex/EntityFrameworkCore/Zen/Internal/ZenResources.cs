/*
 * Supplies cached log-event definitions for the provider's messages, with each message template
 * read from the embedded ZenStrings resources. Every accessor follows one pattern. It casts the
 * logger's definitions to ZenLoggingDefinitions and returns the stored definition if one is set.
 * Otherwise it builds the definition through LazyInitializer, so that concurrent first callers all
 * receive the same stored object. The generic type arguments of each definition fix how many
 * values its message takes and of which types, so each resource string needs matching placeholders
 * or LoggerMessage.Define throws.
 */
using System.Reflection;
using System.Threading;
using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Bradenex.EntityFrameworkCore.Zen.Diagnostics.Internal;
using Microsoft.Extensions.Logging;
using System.Resources;

namespace Bradenex.EntityFrameworkCore.Zen.Internal;

public static class ZenResources
{
    /// <summary>
    /// Resolves strings from the assembly that contains this class; GetString returns null for a
    /// key that is not present.
    /// </summary>
    private static readonly ResourceManager _resourceManager
           = new ResourceManager("Bradenex.EntityFrameworkCore.Zen.Properties.ZenStrings", typeof(ZenResources).GetTypeInfo().Assembly);

    /// <summary>
    /// The only Warning-level message here; two string values fill its template.
    /// </summary>
    public static EventDefinition<string, string> LogDefaultDecimalTypeColumn([NotNull] IDiagnosticsLogger logger)
    {
        // The cast throws InvalidCastException unless the logger carries ZenLoggingDefinitions, so
        // callers must pass a logger built by this provider's services.
        var definition = ((ZenLoggingDefinitions)logger.Definitions).LogDefaultDecimalTypeColumn;
        // Fast path: once the field is set, it is read without any locking.
        if (definition == null)
        {
            // EnsureInitialized runs the factory only while the field is null. If two threads
            // race, both may run it, but only the first result is stored, and both threads get
            // that result.
            definition = LazyInitializer.EnsureInitialized(
                ref ((ZenLoggingDefinitions)logger.Definitions).LogDefaultDecimalTypeColumn,
                () =>
                    new EventDefinition<string, string>(
                        logger.Options,
                        ZenEventId.DecimalTypeDefaultWarning,
                        LogLevel.Warning,
                        "ZenEventId.DecimalTypeDefaultWarning",
                        level => LoggerMessage.Define<string, string>(
                            level,
                            ZenEventId.DecimalTypeDefaultWarning,
                            _resourceManager.GetString("LogDefaultDecimalTypeColumn"))));
        }

        // The field is declared as the base type, so the definition is cast back to its two-string
        // form.
        return (EventDefinition<string, string>)definition;
    }

    /// <summary>
    /// Unlike the other accessors, this builds a FallbackEventDefinition from the raw template
    /// instead of a LoggerMessage.Define delegate, so no argument count is fixed here.
    /// </summary>
    public static FallbackEventDefinition LogFoundColumn([NotNull] IDiagnosticsLogger logger)
    {
        var definition = ((ZenLoggingDefinitions)logger.Definitions).LogFoundColumn;
        // Written without braces, but it is the same single-statement lazy initialization used by
        // the other accessors.
        if (definition == null)
            definition = LazyInitializer.EnsureInitialized(
                ref ((ZenLoggingDefinitions)logger.Definitions).LogFoundColumn,
                () =>
                    new FallbackEventDefinition(
                        logger.Options, ZenEventId.ColumnFound, LogLevel.Debug,
                        "ZenEventId.ColumnFound",
                        _resourceManager.GetString("LogFoundColumn")));

        return (FallbackEventDefinition)definition;
    }

    /// <summary>
    /// Takes four string arguments, so the template must have four placeholders in the same order.
    /// </summary>
    public static EventDefinition<string, string, string, string> LogFoundForeignKey(
        [NotNull] IDiagnosticsLogger logger)
    {
        var definition = ((ZenLoggingDefinitions)logger.Definitions).LogFoundForeignKey;
        if (definition == null)
        {
            definition = LazyInitializer.EnsureInitialized(
                ref ((ZenLoggingDefinitions)logger.Definitions).LogFoundForeignKey,
                () =>
                    new EventDefinition<string, string, string, string>(
                        logger.Options,
                        ZenEventId.ForeignKeyFound,
                        LogLevel.Debug,
                        "ZenEventId.ForeignKeyFound",
                        level => LoggerMessage.Define<string, string, string, string>(
                            level,
                            ZenEventId.ForeignKeyFound,
                            _resourceManager.GetString("LogFoundForeignKey")))
            );
        }

        return (EventDefinition<string, string, string, string>)definition;
    }

    /// <summary>
    /// A single-argument event logged at Debug level.
    /// </summary>
    public static EventDefinition<string> LogFoundTable([NotNull] IDiagnosticsLogger logger)
    {
        var definition = ((ZenLoggingDefinitions)logger.Definitions).LogFoundTable;
        if (definition == null)
        {
            definition = LazyInitializer.EnsureInitialized(
                ref ((ZenLoggingDefinitions)logger.Definitions).LogFoundTable,
                () =>
                    new EventDefinition<string>(
                        logger.Options,
                        ZenEventId.TableFound,
                        LogLevel.Debug,
                        "ZenEventId.TableFound",
                        level => LoggerMessage.Define<string>(
                            level,
                            ZenEventId.TableFound,
                            _resourceManager.GetString("LogFoundTable")))
            );
        }

        return (EventDefinition<string>)definition;
    }

    /// <summary>
    /// Its third argument is a bool rather than a string.
    /// </summary>
    public static EventDefinition<string, string, bool> LogFoundIndex([NotNull] IDiagnosticsLogger logger)
    {
        var definition = ((ZenLoggingDefinitions)logger.Definitions).LogFoundIndex;
        if (definition == null)
        {
            definition = LazyInitializer.EnsureInitialized(
                ref ((ZenLoggingDefinitions)logger.Definitions).LogFoundIndex,
                () =>
                    new EventDefinition<string, string, bool>(
                        logger.Options,
                        ZenEventId.IndexFound,
                        LogLevel.Debug,
                        "ZenEventId.IndexFound",
                        level => LoggerMessage.Define<string, string, bool>(
                            level,
                            ZenEventId.IndexFound,
                            _resourceManager.GetString("LogFoundIndex")))
                    );
        }

        return (EventDefinition<string, string, bool>)definition;
    }

    /// <summary>
    /// Same shape as LogDefaultDecimalTypeColumn, but logged at Debug instead of Warning and under
    /// the primary-key event id.
    /// </summary>
    public static EventDefinition<string, string> LogFoundPrimaryKey([NotNull] IDiagnosticsLogger logger)
    {
        var definition = ((ZenLoggingDefinitions)logger.Definitions).LogFoundPrimaryKey;
        if (definition == null)
        {
            definition = LazyInitializer.EnsureInitialized(
                ref ((ZenLoggingDefinitions)logger.Definitions).LogFoundPrimaryKey,
                () =>
                    new EventDefinition<string, string>(
                        logger.Options,
                        ZenEventId.PrimaryKeyFound,
                        LogLevel.Debug,
                        "ZenEventId.PrimaryKeyFound",
                        level => LoggerMessage.Define<string, string>(
                            level,
                            ZenEventId.PrimaryKeyFound,
                            _resourceManager.GetString("LogFoundPrimaryKey")))
                    );
        }

        return (EventDefinition<string, string>)definition;
    }
}
