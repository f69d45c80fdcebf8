/*
 * Gives EF Core's query pipeline the stock relational postprocessor with no Zen changes. Create
 * builds a fresh RelationalQueryTranslationPostprocessor for every query compilation from the two
 * dependency sets injected into the factory.
 */
using Microsoft.EntityFrameworkCore.Query;

namespace Bradenex.EntityFrameworkCore.Zen.Query.Internal;

/// <summary>
/// Creates the relational postprocessor of translated queries.
/// </summary>
public class ZenQueryTranslationPostprocessorFactory : IQueryTranslationPostprocessorFactory
{
    public ZenQueryTranslationPostprocessorFactory(
        QueryTranslationPostprocessorDependencies dependencies,
        RelationalQueryTranslationPostprocessorDependencies relationalDependencies)
    {
        Dependencies = dependencies;
        RelationalDependencies = relationalDependencies;
    }

    /// <summary>
    /// Both dependency sets are kept for Create, and for subclasses that override it.
    /// </summary>
    protected virtual QueryTranslationPostprocessorDependencies Dependencies { get; }

    protected virtual RelationalQueryTranslationPostprocessorDependencies RelationalDependencies { get; }

    /// <summary>
    /// A new postprocessor is made per call because each one is bound to a single query's
    /// compilation context.
    /// </summary>
    public virtual QueryTranslationPostprocessor Create(QueryCompilationContext queryCompilationContext)
        => new RelationalQueryTranslationPostprocessor(Dependencies, RelationalDependencies, queryCompilationContext);
}
