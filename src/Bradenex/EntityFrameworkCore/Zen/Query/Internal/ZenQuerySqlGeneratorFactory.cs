using Microsoft.EntityFrameworkCore.Query;

namespace Bradenex.EntityFrameworkCore.Zen.Query.Internal;

/// <summary>
///     The class responsible for creating the generator of SQL from the relational command structure.
/// </summary>
/// <remarks>
///     <para>
///         Instances of this class are typically created via dependency injection rather than being directly referenced by
///         application code.
///     </para>
///     <para>
///         The service lifetime is <see cref="ServiceLifetime.Scoped" />. This means that each
///         <see cref="DbContext" /> instance will use its own instance of this service.
///         The implementation may depend on other services registered as any <see cref="ServiceLifetime" />.
///     </para>
/// </remarks>
public class ZenQuerySqlGeneratorFactory : IQuerySqlGeneratorFactory
{
    /// <summary>
    /// Captured once and passed to every generator this factory creates. Create returns a new
    /// generator on each call rather than a shared one, because a generator appends SQL text to its
    /// own builder while visiting and so must not be reused across queries.
    /// </summary>
    private readonly QuerySqlGeneratorDependencies _dependencies;

    /// <summary>
    ///     Creates a new instance of the <see cref="ZenQuerySqlGeneratorFactory" /> class.
    /// </summary>
    /// <param name="dependencies">
    ///     The <see cref="QuerySqlGeneratorDependencies" /> to be used.
    /// </param>
    public ZenQuerySqlGeneratorFactory(QuerySqlGeneratorDependencies dependencies)
        => _dependencies = dependencies;

    /// <summary>
    ///     Creates a new <see cref="QuerySqlGenerator" />.
    /// </summary>
    /// <returns>A new <see cref="QuerySqlGenerator" />.</returns>
    public virtual QuerySqlGenerator Create()
        => new ZenQuerySqlGenerator(_dependencies);
}
