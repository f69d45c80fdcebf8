/*
 * Gives EF Core a stock RelationalSqlTranslatingExpressionVisitor for each query, built from the
 * injected dependencies plus that query's compilation context and queryable-method visitor. The
 * visitor itself adds no Zen-specific translation.
 */
using Microsoft.EntityFrameworkCore.Query;

namespace Bradenex.EntityFrameworkCore.Zen.Query.Internal;

/// <summary>
/// Creates the relational translator of LINQ expressions into SQL expressions.
/// </summary>
public class ZenSqlTranslatingExpressionVisitorFactory : IRelationalSqlTranslatingExpressionVisitorFactory
{
    public ZenSqlTranslatingExpressionVisitorFactory(RelationalSqlTranslatingExpressionVisitorDependencies dependencies)
        => Dependencies = dependencies;

    protected virtual RelationalSqlTranslatingExpressionVisitorDependencies Dependencies { get; }

    /// <summary>
    /// A new visitor is made per call and is tied to the given compilation context.
    /// </summary>
    public virtual RelationalSqlTranslatingExpressionVisitor Create(
        QueryCompilationContext queryCompilationContext,
        QueryableMethodTranslatingExpressionVisitor queryableMethodTranslatingExpressionVisitor)
        => new(Dependencies, queryCompilationContext, queryableMethodTranslatingExpressionVisitor);
}
