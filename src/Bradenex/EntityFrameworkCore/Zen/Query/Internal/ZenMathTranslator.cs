using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Query.SqlExpressions;

namespace Bradenex.EntityFrameworkCore.Zen.Query.Internal;

/// <summary>
///     Translates Math.Abs, Ceiling, Floor, Round, Pow and Sqrt into Zen numeric functions.
/// </summary>
public class ZenMathTranslator : IMethodCallTranslator
{
    /// <summary>
    /// The Zen function of each Math method, for every overload of that name.
    /// </summary>
    private static readonly Dictionary<string, string> _functionMapping = new()
    {
        { nameof(Math.Abs), "ABS" },
        { nameof(Math.Ceiling), "CEILING" },
        { nameof(Math.Floor), "FLOOR" },
        { nameof(Math.Round), "ROUND" },
        { nameof(Math.Pow), "POWER" },
        { nameof(Math.Sqrt), "SQRT" }
    };

    private readonly ISqlExpressionFactory _sqlExpressionFactory;

    /// <summary>
    ///     Creates a new instance of the <see cref="ZenMathTranslator" /> class.
    /// </summary>
    /// <param name="sqlExpressionFactory">
    ///     A <see cref="ISqlExpressionFactory" /> used to produce
    ///     <see cref="SqlExpression" /> nodes.
    /// </param>
    public ZenMathTranslator(ISqlExpressionFactory sqlExpressionFactory)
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
        // Only Round takes a second argument that isn't a number to compute on (the digits), and
        // the MidpointRounding overloads aren't Zen's.
        if (method.DeclaringType != typeof(Math)
            || !_functionMapping.TryGetValue(method.Name, out var functionName)
            || method.GetParameters().Any(p => p.ParameterType == typeof(MidpointRounding)))
        {
            return null;
        }

        var sqlArguments = arguments.Select(a => _sqlExpressionFactory.ApplyDefaultTypeMapping(a)).ToArray();

        // The result has the type of the value it is computed from, except for Pow and Sqrt.
        return _sqlExpressionFactory.Function(
            functionName,
            sqlArguments,
            true,
            sqlArguments.Select(_ => true),
            method.ReturnType,
            method.ReturnType == sqlArguments[0].Type ? sqlArguments[0].TypeMapping : null);
    }
}
