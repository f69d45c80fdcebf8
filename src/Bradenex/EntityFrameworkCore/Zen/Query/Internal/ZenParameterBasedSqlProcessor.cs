using Microsoft.EntityFrameworkCore.Query;

namespace Bradenex.EntityFrameworkCore.Zen.Query.Internal;

/// <summary>
/// The relational processing of a query's SQL once its parameter values are known.
/// </summary>
public class ZenParameterBasedSqlProcessor : RelationalParameterBasedSqlProcessor
{
    public ZenParameterBasedSqlProcessor(
        RelationalParameterBasedSqlProcessorDependencies dependencies,
        bool useRelationalNulls)
        : base(dependencies, useRelationalNulls)
    {
    }
}
