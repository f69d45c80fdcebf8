using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Query.SqlExpressions;

namespace Bradenex.EntityFrameworkCore.Zen.Query.Internal;

/// <summary>
///     Translates the EF.Functions.DateDiff functions into the Zen DATEDIFF function.
/// </summary>
public class ZenDateDiffFunctionsTranslator : IMethodCallTranslator
{
    /// <summary>
    /// The DATEDIFF part of each function, found by exact signature (DbFunctions, DateTime, DateTime).
    /// </summary>
    private static readonly Dictionary<MethodInfo, string> _methodInfoDatePartMapping = new()
    {
        { GetMethod(nameof(ZenDbFunctionsExtensions.DateDiffYear)), "year" },
        { GetMethod(nameof(ZenDbFunctionsExtensions.DateDiffMonth)), "month" },
        { GetMethod(nameof(ZenDbFunctionsExtensions.DateDiffDay)), "day" }
    };

    private readonly ISqlExpressionFactory _sqlExpressionFactory;

    /// <summary>
    ///     Creates a new instance of the <see cref="ZenDateDiffFunctionsTranslator" /> class.
    /// </summary>
    /// <param name="sqlExpressionFactory">
    ///     A <see cref="ISqlExpressionFactory" /> used to produce
    ///     <see cref="SqlExpression" /> nodes.
    /// </param>
    public ZenDateDiffFunctionsTranslator(ISqlExpressionFactory sqlExpressionFactory)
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
        if (!_methodInfoDatePartMapping.TryGetValue(method, out var datePart))
        {
            return null;
        }

        // arguments[0] is the DbFunctions placeholder; the two dates share one type mapping.
        var typeMapping = ExpressionExtensions.InferTypeMapping(arguments[1], arguments[2]);

        return _sqlExpressionFactory.Function(
            "DATEDIFF",
            [
                _sqlExpressionFactory.Fragment(datePart),
                _sqlExpressionFactory.ApplyTypeMapping(arguments[1], typeMapping),
                _sqlExpressionFactory.ApplyTypeMapping(arguments[2], typeMapping)
            ],
            true,
            [false, true, true],
            typeof(int));
    }

    private static MethodInfo GetMethod(string name)
        => typeof(ZenDbFunctionsExtensions).GetRuntimeMethod(name, [typeof(DbFunctions), typeof(DateTime), typeof(DateTime)])!;
}
