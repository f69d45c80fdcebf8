using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Query.SqlExpressions;

namespace Bradenex.EntityFrameworkCore.Zen.Query.Internal;
/// <summary>
///     Provides access to date manipulation functions.
/// </summary>
public class ZenIsDateFunctionTranslator : IMethodCallTranslator
{
    private readonly ISqlExpressionFactory _sqlExpressionFactory;

    /// <summary>
    /// Only IsDate(DbFunctions, string) matches; any other overload or method falls through to the
    /// next translator.
    /// </summary>
    private static readonly MethodInfo _methodInfo
        = typeof(ZenDbFunctionsExtensions)
            .GetRuntimeMethod(
                nameof(ZenDbFunctionsExtensions.IsDate),
                [typeof(DbFunctions), typeof(string)]);

    /// <summary>
    ///     Creates a new instance of the <see cref="ZenIsDateFunctionTranslator" /> class.
    /// </summary>
    /// <param name="sqlExpressionFactory">
    ///     A <see cref="ISqlExpressionFactory" /> used to produce
    ///     <see cref="SqlExpression" /> nodes.
    /// </param>
    public ZenIsDateFunctionTranslator(ISqlExpressionFactory sqlExpressionFactory)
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
        if (!_methodInfo.Equals(method))
        {
            return null;
        }

        // arguments[1] is the string to test, because arguments[0] is the DbFunctions placeholder.
        // The ISDATE call is wrapped in a Convert to the method's own return type, so the SQL
        // result is read back as that CLR type rather than whatever type the database function
        // reports.
        return _sqlExpressionFactory.Convert(
            _sqlExpressionFactory.Function(
                "ISDATE",
                new[]
                {
                    arguments[1]
                },
                false,
                new[] { false },
                _methodInfo.ReturnType),
            _methodInfo.ReturnType);
    }
}
