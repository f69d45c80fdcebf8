using Microsoft.EntityFrameworkCore.Diagnostics;

namespace Microsoft.EntityFrameworkCore;

/// <summary>
///     Zen functions for <see cref="EF.Functions" />, translated in LINQ to Entities queries. Called
///     anywhere else they throw.
/// </summary>
public static class ZenDbFunctionsExtensions
{
    /// <summary>
    ///     POSITION: the 1-based place of <paramref name="searchFor" /> in the column
    ///     <paramref name="searchIn" />, or 0 when it isn't there.
    /// </summary>
    public static int Position(this DbFunctions _, string searchIn, string searchFor)
        => throw new InvalidOperationException(CoreStrings.FunctionOnClient(nameof(Position)));

    /// <summary>
    ///     ISDATE: whether the text is a valid date.
    /// </summary>
    public static bool IsDate(this DbFunctions _, string expression)
        => throw new InvalidOperationException(CoreStrings.FunctionOnClient(nameof(IsDate)));

    /// <summary>
    ///     DATEDIFF(year, start, end): the year boundaries crossed between the two dates.
    /// </summary>
    public static int DateDiffYear(this DbFunctions _, DateTime startDate, DateTime endDate)
        => throw new InvalidOperationException(CoreStrings.FunctionOnClient(nameof(DateDiffYear)));

    /// <summary>
    ///     DATEDIFF(month, start, end): the month boundaries crossed between the two dates.
    /// </summary>
    public static int DateDiffMonth(this DbFunctions _, DateTime startDate, DateTime endDate)
        => throw new InvalidOperationException(CoreStrings.FunctionOnClient(nameof(DateDiffMonth)));

    /// <summary>
    ///     DATEDIFF(day, start, end): the day boundaries crossed between the two dates.
    /// </summary>
    public static int DateDiffDay(this DbFunctions _, DateTime startDate, DateTime endDate)
        => throw new InvalidOperationException(CoreStrings.FunctionOnClient(nameof(DateDiffDay)));
}
