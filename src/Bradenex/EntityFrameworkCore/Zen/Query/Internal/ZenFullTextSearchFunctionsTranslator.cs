using System.Reflection;
using Bradenex.EntityFrameworkCore.Zen.Internal;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Query.SqlExpressions;

namespace Bradenex.EntityFrameworkCore.Zen.Query.Internal;

/// <summary>
///     Provides access to full-text search functions.
/// </summary>
public class ZenFullTextSearchFunctionsTranslator : IMethodCallTranslator
{
    private const string PositionFunctionName = "POSITION";
    private readonly ISqlExpressionFactory _sqlExpressionFactory;

    /// <summary>
    /// Resolved once by exact signature (DbFunctions, string, string), so only that Position
    /// overload is translated; Translate matches the method by identity through the dictionary
    /// below.
    /// </summary>
    private static readonly MethodInfo _positionMethodInfo
        = typeof(ZenDbFunctionsExtensions)
            .GetRuntimeMethod(
                nameof(ZenDbFunctionsExtensions.Position),
                [typeof(DbFunctions), typeof(string), typeof(string)]);

    private static readonly IDictionary<MethodInfo, string> _functionMapping
        = new Dictionary<MethodInfo, string> { { _positionMethodInfo, PositionFunctionName } };

    /// <summary>
    ///     Creates a new instance of the <see cref="ZenFullTextSearchFunctionsTranslator" /> class.
    /// </summary>
    /// <param name="sqlExpressionFactory">
    ///     A <see cref="ISqlExpressionFactory" /> used to produce
    ///     <see cref="SqlExpression" /> nodes.
    /// </param>
    public ZenFullTextSearchFunctionsTranslator(ISqlExpressionFactory sqlExpressionFactory)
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
        if (_functionMapping.TryGetValue(method, out var functionName))
        {
            // arguments[0] is the DbFunctions placeholder, so the text to search in is
            // arguments[1] and the text to find is arguments[2].
            var searchIn = arguments[1];
            
            /*
             * Some functions, like the SQL Position function, require that the second argument
             * be the name of a column containing the text to search in. Therefore in those cases,
             * the caller must provide a column expression.
             */
            if (searchIn is not ColumnExpression foundColumn)
            {
                throw new InvalidOperationException(ZenStrings.InvalidColumnNameForPosition);
            }

            // The search term takes the column's type mapping, so a literal or parameter is sent
            // with the same store type as the column it is compared against.
            var searchFor = _sqlExpressionFactory.ApplyTypeMapping(arguments[2], foundColumn.TypeMapping);
            var functionParameters = new List<SqlExpression>
            {
                searchFor,
                foundColumn
            };
            // The result is typed as int and marked as never null.
            return _sqlExpressionFactory.Function(functionName, functionParameters, false, new[] { false, false }, typeof(int));
        }

        // Returning null lets the next registered translator try the call.
        return null;
    }
}
