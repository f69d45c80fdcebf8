using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Query.SqlExpressions;

namespace Bradenex.EntityFrameworkCore.Zen.Query.Internal;

/// <summary>
///     Translates the one-argument Convert.ToInt32, ToInt64, ToDouble, ToDecimal and ToString into
///     Zen's CONVERT(value, SQL_...).
/// </summary>
public class ZenConvertTranslator : IMethodCallTranslator
{
    /// <summary>
    /// The Zen type that each Convert method converts to, written into the SQL as raw text.
    /// </summary>
    private static readonly Dictionary<string, string> _typeMapping = new()
    {
        { nameof(Convert.ToInt32), "SQL_INTEGER" },
        { nameof(Convert.ToInt64), "SQL_BIGINT" },
        { nameof(Convert.ToDouble), "SQL_DOUBLE" },
        { nameof(Convert.ToDecimal), "SQL_DECIMAL" },
        { nameof(Convert.ToString), "SQL_CHAR" }
    };

    /// <summary>
    /// The argument types that CONVERT takes.
    /// </summary>
    private static readonly Type[] _supportedTypes =
    [
        typeof(bool), typeof(byte), typeof(decimal), typeof(double), typeof(float),
        typeof(int), typeof(long), typeof(short), typeof(string)
    ];

    private readonly ISqlExpressionFactory _sqlExpressionFactory;

    /// <summary>
    ///     Creates a new instance of the <see cref="ZenConvertTranslator" /> class.
    /// </summary>
    /// <param name="sqlExpressionFactory">
    ///     A <see cref="ISqlExpressionFactory" /> used to produce
    ///     <see cref="SqlExpression" /> nodes.
    /// </param>
    public ZenConvertTranslator(ISqlExpressionFactory sqlExpressionFactory)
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
        var parameters = method.GetParameters();
        if (method.DeclaringType != typeof(Convert)
            || parameters.Length != 1
            || !_supportedTypes.Contains(parameters[0].ParameterType)
            || !_typeMapping.TryGetValue(method.Name, out var targetDataType))
        {
            return null;
        }

        return _sqlExpressionFactory.Function(
            "CONVERT",
            [_sqlExpressionFactory.ApplyDefaultTypeMapping(arguments[0]), _sqlExpressionFactory.Fragment(targetDataType)],
            true,
            [true, false],
            method.ReturnType);
    }
}
