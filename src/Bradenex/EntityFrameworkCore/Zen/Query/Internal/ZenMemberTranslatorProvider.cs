/*
 * Adds a member translator that the relational provider consults for property accesses in LINQ
 * queries. It maps string length and DateTime members to Zen SQL functions. Translate returns null
 * for every member it does not handle, which leaves that member to the other translators.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Query.SqlExpressions;

namespace Bradenex.EntityFrameworkCore.Zen.Query.Internal;

/// <summary>
///     Translates string.Length and DateTime.Now, Year, Month and Day into Zen functions, ahead of
///     the relational member translators.
/// </summary>
public class ZenMemberTranslatorProvider : RelationalMemberTranslatorProvider
{
    public ZenMemberTranslatorProvider([NotNull] RelationalMemberTranslatorProviderDependencies dependencies)
        : base(dependencies)
        => AddTranslators([new ZenMemberTranslator(dependencies.SqlExpressionFactory)]);

    private sealed class ZenMemberTranslator(ISqlExpressionFactory sqlExpressionFactory) : IMemberTranslator
    {
        /// <summary>
        /// The Zen function of each DateTime part.
        /// </summary>
        private static readonly Dictionary<string, string> _dateParts = new()
        {
            { nameof(DateTime.Year), "YEAR" },
            { nameof(DateTime.Month), "MONTH" },
            { nameof(DateTime.Day), "DAYOFMONTH" }
        };

        public SqlExpression? Translate(
            SqlExpression? instance,
            MemberInfo member,
            Type returnType,
            IDiagnosticsLogger<DbLoggerCategory.Query> logger)
        {
            // The instance check rules out a static access. The nullability flags make LENGTH(x)
            // null whenever x is null; for example, p.Name.Length becomes LENGTH of the Name
            // column.
            if (member.DeclaringType == typeof(string) && member.Name == nameof(string.Length) && instance != null)
            {
                return sqlExpressionFactory.Function("LENGTH", [instance], true, [true], returnType);
            }

            if (member.DeclaringType != typeof(DateTime))
            {
                return null;
            }

            // Now is static, so it has no instance. NOW() takes no arguments and is marked never
            // null. UtcNow and Today fall through to the dictionary, miss, and give null.
            if (member.Name == nameof(DateTime.Now))
            {
                return sqlExpressionFactory.Function("NOW", Array.Empty<SqlExpression>(), false, [], returnType);
            }

            // These parts need an instance; for example, o.Date.Month becomes MONTH applied to the
            // Date column.
            return instance != null && _dateParts.TryGetValue(member.Name, out var function)
                ? sqlExpressionFactory.Function(function, [instance], true, [true], returnType)
                : null;
        }
    }
}
