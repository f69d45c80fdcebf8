using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Query.SqlExpressions;

namespace Bradenex.EntityFrameworkCore.Zen.Query.Internal;

/// <summary>
///     The default implementation of <see cref="IQuerySqlGenerator" />. Uses the standard underlying command builder.
/// </summary>
/// <remarks>
///     <para>
///         This is generally not used in application code, which is the reason the
///         <see cref="IQuerySqlGenerator" /> should be depended upon, and not this type.
///     </para>
///     <para>
///         The service lifetime is <see cref="ServiceLifetime.Scoped" />. That is, each
///         <see cref="DbContext" /> instance will use its own instance of this service.
///         However, the implementation may depend on other services registered as
///         <see cref="ServiceLifetime.Singleton" />.
///     </para>
/// </remarks>
public class ZenQuerySqlGenerator(QuerySqlGeneratorDependencies dependencies) : QuerySqlGenerator(dependencies)
{
    protected override void GenerateLimitOffset(SelectExpression selectExpression)
    {
        // OFFSET follows a LIMIT, so Skip without Take is written with the largest row count.
        if (selectExpression.Limit is not null || selectExpression.Offset is not null)
        {
            // The clause starts on its own line. For example, Skip(20).Take(10) gives "LIMIT 10
            // OFFSET 20", or parameter placeholders in place of the numbers.
            Sql.AppendLine().Append("LIMIT ");
            if (selectExpression.Limit is not null)
            {
                Visit(selectExpression.Limit);
            }
            else
            {
                Sql.Append(int.MaxValue.ToString());
            }

            if (selectExpression.Offset is not null)
            {
                Sql.Append(" OFFSET ");
                Visit(selectExpression.Offset);
            }
        }
    }
}
