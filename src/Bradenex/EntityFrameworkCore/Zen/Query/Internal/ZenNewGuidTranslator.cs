using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Query.SqlExpressions;

namespace Bradenex.EntityFrameworkCore.Zen.Query.Internal;

/// <summary>
///     Provides platform independent NewGuid function.
/// </summary>
public class ZenNewGuidTranslator : IMethodCallTranslator
{
    private readonly ISqlExpressionFactory _sqlExpressionFactory;

    /// <summary>
    /// Only the parameterless static Guid.NewGuid matches, found by name and an empty parameter
    /// list.
    /// </summary>
    private static readonly MethodInfo _methodInfo
        = typeof(Guid).GetRuntimeMethod(nameof(Guid.NewGuid), []);
    
    /// <summary>
    ///     Creates a new instance of the <see cref="ZenNewGuidTranslator" /> class.
    /// </summary>
    /// <param name="sqlExpressionFactory">
    ///     A <see cref="ISqlExpressionFactory" /> used to produce
    ///     <see cref="SqlExpression" /> nodes.
    /// </param>
    public ZenNewGuidTranslator(ISqlExpressionFactory sqlExpressionFactory)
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

        // NEWID takes no arguments and is typed as the method's return type, Guid, never null.
        // Because the call is translated, the value is produced by the database when the query
        // runs, not once by the client.
        return _sqlExpressionFactory.Function(
            "NEWID",
            Array.Empty<SqlExpression>(),
            false,
            [false],
            method.ReturnType);
    }
}
