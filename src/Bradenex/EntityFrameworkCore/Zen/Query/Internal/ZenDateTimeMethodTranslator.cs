using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Query.SqlExpressions;

namespace Bradenex.EntityFrameworkCore.Zen.Query.Internal;

/// <summary>
///     Translates the DateTime.Add... methods into the Zen DATEADD function.
/// </summary>
public class ZenDateTimeMethodTranslator : IMethodCallTranslator
{
    /// <summary>
    /// The DATEADD part of each method, written as a keyword: for example DATEADD(day, 5, date).
    /// </summary>
    private static readonly Dictionary<MethodInfo, string> _methodInfoDatePartMapping = new()
    {
        { typeof(DateTime).GetRuntimeMethod(nameof(DateTime.AddYears), [typeof(int)])!, "year" },
        { typeof(DateTime).GetRuntimeMethod(nameof(DateTime.AddMonths), [typeof(int)])!, "month" },
        { typeof(DateTime).GetRuntimeMethod(nameof(DateTime.AddDays), [typeof(double)])!, "day" },
        { typeof(DateTime).GetRuntimeMethod(nameof(DateTime.AddHours), [typeof(double)])!, "hour" },
        { typeof(DateTime).GetRuntimeMethod(nameof(DateTime.AddMinutes), [typeof(double)])!, "minute" },
        { typeof(DateTime).GetRuntimeMethod(nameof(DateTime.AddSeconds), [typeof(double)])!, "second" }
    };

    private readonly ISqlExpressionFactory _sqlExpressionFactory;

    /// <summary>
    ///     Creates a new instance of the <see cref="ZenDateTimeMethodTranslator" /> class.
    /// </summary>
    /// <param name="sqlExpressionFactory">
    ///     A <see cref="ISqlExpressionFactory" /> used to produce
    ///     <see cref="SqlExpression" /> nodes.
    /// </param>
    public ZenDateTimeMethodTranslator(ISqlExpressionFactory sqlExpressionFactory)
        => _sqlExpressionFactory = sqlExpressionFactory;

    /// <summary>
    ///     Translates a method call into the corresponding SQL
    /// </summary>
    /// <param name="instance">If method is an instance method, the target instance. Otherwise, <see langword="null" />.</param>
    /// <param name="method">The method being called.</param>
    /// <param name="arguments">The arguments passed to the method.</param>
    /// <param name="logger"></param>
    /// <returns>
    ///     A SQL expression representing the translated SQL. If method is not supported, <see langword="null" />
    ///     should be returned.
    /// </returns>
    public virtual SqlExpression? Translate(
        SqlExpression? instance,
        MethodInfo method,
        IReadOnlyList<SqlExpression> arguments,
        IDiagnosticsLogger<DbLoggerCategory.Query> logger)
    {
        if (instance is null || !_methodInfoDatePartMapping.TryGetValue(method, out var datePart))
        {
            return null;
        }

        return _sqlExpressionFactory.Function(
            "DATEADD",
            [_sqlExpressionFactory.Fragment(datePart), _sqlExpressionFactory.ApplyDefaultTypeMapping(arguments[0]), instance],
            true,
            [false, true, true],
            instance.Type,
            instance.TypeMapping);
    }
}
