using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Query.SqlExpressions;

namespace Bradenex.EntityFrameworkCore.Zen.Query.Internal;

/// <summary>
///     Translates string methods into Zen string functions.
/// </summary>
public class ZenStringMethodTranslator : IMethodCallTranslator
{
    private static readonly MethodInfo _containsMethodInfo = typeof(string).GetRuntimeMethod(nameof(string.Contains), [typeof(string)])!;
    private static readonly MethodInfo _startsWithMethodInfo = typeof(string).GetRuntimeMethod(nameof(string.StartsWith), [typeof(string)])!;
    private static readonly MethodInfo _endsWithMethodInfo = typeof(string).GetRuntimeMethod(nameof(string.EndsWith), [typeof(string)])!;
    private static readonly MethodInfo _toUpperMethodInfo = typeof(string).GetRuntimeMethod(nameof(string.ToUpper), [])!;
    private static readonly MethodInfo _toLowerMethodInfo = typeof(string).GetRuntimeMethod(nameof(string.ToLower), [])!;
    private static readonly MethodInfo _trimMethodInfo = typeof(string).GetRuntimeMethod(nameof(string.Trim), [])!;
    private static readonly MethodInfo _substringMethodInfo = typeof(string).GetRuntimeMethod(nameof(string.Substring), [typeof(int), typeof(int)])!;
    private static readonly MethodInfo _replaceMethodInfo = typeof(string).GetRuntimeMethod(nameof(string.Replace), [typeof(string), typeof(string)])!;

    private readonly ISqlExpressionFactory _sqlExpressionFactory;

    /// <summary>
    ///     Creates a new instance of the <see cref="ZenStringMethodTranslator" /> class.
    /// </summary>
    /// <param name="sqlExpressionFactory">
    ///     A <see cref="ISqlExpressionFactory" /> used to produce
    ///     <see cref="SqlExpression" /> nodes.
    /// </param>
    public ZenStringMethodTranslator(ISqlExpressionFactory sqlExpressionFactory)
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
        if (instance is null)
        {
            return null;
        }

        if (_toUpperMethodInfo.Equals(method) || _toLowerMethodInfo.Equals(method))
        {
            return StringFunction(_toUpperMethodInfo.Equals(method) ? "UPPER" : "LOWER", instance, [instance]);
        }

        if (_trimMethodInfo.Equals(method))
        {
            return StringFunction("LTRIM", instance, [StringFunction("RTRIM", instance, [instance])]);
        }

        if (_substringMethodInfo.Equals(method))
        {
            // Zen counts from 1, .NET from 0.
            return StringFunction(
                "SUBSTRING",
                instance,
                [
                    instance,
                    _sqlExpressionFactory.Add(arguments[0], _sqlExpressionFactory.Constant(1)),
                    arguments[1]
                ]);
        }

        if (_replaceMethodInfo.Equals(method))
        {
            var typeMapping = ExpressionExtensions.InferTypeMapping(instance, arguments[0], arguments[1]);

            return StringFunction(
                "REPLACE",
                instance,
                [
                    _sqlExpressionFactory.ApplyTypeMapping(instance, typeMapping),
                    _sqlExpressionFactory.ApplyTypeMapping(arguments[0], typeMapping),
                    _sqlExpressionFactory.ApplyTypeMapping(arguments[1], typeMapping)
                ]);
        }

        if (_containsMethodInfo.Equals(method) || _startsWithMethodInfo.Equals(method) || _endsWithMethodInfo.Equals(method))
        {
            var typeMapping = ExpressionExtensions.InferTypeMapping(instance, arguments[0]);
            var searchIn = _sqlExpressionFactory.ApplyTypeMapping(instance, typeMapping);
            var searchFor = _sqlExpressionFactory.ApplyTypeMapping(arguments[0], typeMapping);

            if (_containsMethodInfo.Equals(method))
            {
                // POSITION(text to find, text to search) is 0 when the text isn't there.
                return _sqlExpressionFactory.GreaterThan(
                    _sqlExpressionFactory.Function("POSITION", [searchFor, searchIn], true, [true, true], typeof(int)),
                    _sqlExpressionFactory.Constant(0));
            }

            // LEFT or RIGHT of the text, as long as the text to find, is that text.
            var length = _sqlExpressionFactory.Function("LENGTH", [searchFor], true, [true], typeof(int));
            return _sqlExpressionFactory.Equal(
                StringFunction(_startsWithMethodInfo.Equals(method) ? "LEFT" : "RIGHT", searchIn, [searchIn, length]),
                searchFor);
        }

        return null;
    }

    private SqlExpression StringFunction(string name, SqlExpression instance, SqlExpression[] arguments)
        => _sqlExpressionFactory.Function(
            name,
            arguments,
            true,
            arguments.Select(_ => true),
            typeof(string),
            instance.TypeMapping);
}
