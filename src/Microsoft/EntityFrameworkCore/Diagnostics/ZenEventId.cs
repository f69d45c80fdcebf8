using Microsoft.Extensions.Logging;

namespace Microsoft.EntityFrameworkCore.Diagnostics;

/// <summary>
///     Event IDs for Zen events, in the range that EF Core leaves to database providers.
/// </summary>
public static class ZenEventId
{
    private enum Id
    {
        // Model validation events
        DecimalTypeDefaultWarning = CoreEventId.ProviderBaseId,

        // Scaffolding events
        ColumnFound = CoreEventId.ProviderDesignBaseId,
        ForeignKeyFound,
        TableFound,
        IndexFound,
        PrimaryKeyFound
    }

    private static EventId MakeValidationId(Id id)
        => new((int)id, DbLoggerCategory.Model.Validation.Name + "." + id);

    private static EventId MakeScaffoldingId(Id id)
        => new((int)id, DbLoggerCategory.Scaffolding.Name + "." + id);

    /// <summary>
    ///     No store type was given for a decimal property, so the default precision and scale are used.
    /// </summary>
    public static readonly EventId DecimalTypeDefaultWarning = MakeValidationId(Id.DecimalTypeDefaultWarning);

    /// <summary>
    ///     A column was found.
    /// </summary>
    public static readonly EventId ColumnFound = MakeScaffoldingId(Id.ColumnFound);

    /// <summary>
    ///     A foreign key was found.
    /// </summary>
    public static readonly EventId ForeignKeyFound = MakeScaffoldingId(Id.ForeignKeyFound);

    /// <summary>
    ///     A table was found.
    /// </summary>
    public static readonly EventId TableFound = MakeScaffoldingId(Id.TableFound);

    /// <summary>
    ///     An index was found.
    /// </summary>
    public static readonly EventId IndexFound = MakeScaffoldingId(Id.IndexFound);

    /// <summary>
    ///     A primary key was found.
    /// </summary>
    public static readonly EventId PrimaryKeyFound = MakeScaffoldingId(Id.PrimaryKeyFound);
}
