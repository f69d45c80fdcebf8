/*
 * Builds a ZenParameterBasedSqlProcessor on request, passing along the dependencies captured at
 * construction together with the caller's relational-nulls flag.
 */
using Microsoft.EntityFrameworkCore.Query;

namespace Bradenex.EntityFrameworkCore.Zen.Query.Internal;

public class ZenParameterBasedSqlProcessorFactory : IRelationalParameterBasedSqlProcessorFactory
{
    public ZenParameterBasedSqlProcessorFactory(RelationalParameterBasedSqlProcessorDependencies dependencies)
        => Dependencies = dependencies;

    protected virtual RelationalParameterBasedSqlProcessorDependencies Dependencies { get; }

    /// <summary>
    /// Each call returns a new processor; the factory itself holds only the shared dependencies.
    /// </summary>
    public virtual RelationalParameterBasedSqlProcessor Create(bool useRelationalNulls)
    {
        return new ZenParameterBasedSqlProcessor(Dependencies, useRelationalNulls);
    }
}
