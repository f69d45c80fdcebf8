using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Query.SqlExpressions;

namespace Bradenex.EntityFrameworkCore.Zen.Query.Internal;

/// <summary>
///    Translates the ToString() method into a function appropriate for Zen.
/// </summary>
public class ZenObjectToStringTranslator : IMethodCallTranslator
{
    /// <summary>
    /// Every type in the table converts to this one target, which is written into the SQL as raw
    /// text.
    /// </summary>
    private const string SQL_CHAR_TYPE = "SQL_CHAR";
    private readonly ISqlExpressionFactory _sqlExpressionFactory;

    /// <summary>
    /// A type mapping between the CLR type and the equivalent type in SQL/Zen.
    /// </summary>
    private static readonly Dictionary<Type, string> _typeMapping = new()
    {
        { typeof(int), SQL_CHAR_TYPE },
        { typeof(long), SQL_CHAR_TYPE },
        { typeof(DateTime), SQL_CHAR_TYPE },
        { typeof(Guid), SQL_CHAR_TYPE },
        { typeof(byte), SQL_CHAR_TYPE },
        { typeof(double), SQL_CHAR_TYPE },
        { typeof(DateTimeOffset), SQL_CHAR_TYPE },
        { typeof(char), SQL_CHAR_TYPE },
        { typeof(short), SQL_CHAR_TYPE },
        { typeof(float), SQL_CHAR_TYPE },
        { typeof(decimal), SQL_CHAR_TYPE },
        { typeof(TimeSpan), SQL_CHAR_TYPE },
        { typeof(uint), SQL_CHAR_TYPE },
        { typeof(ushort), SQL_CHAR_TYPE },
        { typeof(ulong), SQL_CHAR_TYPE },
        { typeof(sbyte), SQL_CHAR_TYPE }
    };
    
    /// <summary>
    ///     Creates a new instance of the <see cref="ZenObjectToStringTranslator" /> class.
    /// </summary>
    /// <param name="sqlExpressionFactory">
    ///     A <see cref="ISqlExpressionFactory" /> used to produce
    ///     <see cref="SqlExpression" /> nodes.
    /// </param>
    public ZenObjectToStringTranslator(ISqlExpressionFactory sqlExpressionFactory)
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
        // Matching by name alone accepts ToString on any type. Requiring zero arguments excludes
        // overloads taking a format or provider, since the target object arrives separately as
        // instance.
        if (!method.Name.Equals(nameof(ToString)) || (arguments.Count != 0))
        {
            return null;
        }

        // Static calls have no instance, and types missing from the table (string, bool, enums and
        // others) return null. UnwrapNullableType lets int? use the int entry.
        if ((instance is null) ||
            !_typeMapping.TryGetValue(instance.Type.UnwrapNullableType(), out var targetDataType))
        {
            return null;
        }
        
        // A fragment emits SQL_CHAR unquoted and unparameterized, giving for example
        // CONVERT(column, SQL_CHAR).
        return _sqlExpressionFactory.Function(
            "CONVERT",
            new[] { instance, _sqlExpressionFactory.Fragment(targetDataType) },
            true,
            [true, false],
            typeof(string));
    }
}
