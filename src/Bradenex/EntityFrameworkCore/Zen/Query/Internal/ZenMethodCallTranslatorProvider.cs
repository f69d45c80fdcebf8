using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Query;

namespace Bradenex.EntityFrameworkCore.Zen.Query.Internal;

/// <summary>
///     <para>
///         This type is typically used by database providers (and other extensions).
///         It is generally not used in application code.
///     </para>
///     <para>
///         The service lifetime is <see cref="ServiceLifetime.Singleton" />. This means a single instance
///         is used by many <see cref="DbContext" /> instances. The implementation must be thread-safe.
///         This service cannot depend on services registered as <see cref="ServiceLifetime.Scoped" />.
///     </para>
/// </summary>
public class ZenMethodCallTranslatorProvider : RelationalMethodCallTranslatorProvider
{
    /// <summary>
    ///     Creates a new instance of the <see cref="ZenMethodCallTranslatorProvider" /> class.
    /// </summary>
    /// <param name="dependencies">Parameter object containing dependencies for this service.</param>
    public ZenMethodCallTranslatorProvider(
        [JetBrains.Annotations.NotNull] RelationalMethodCallTranslatorProviderDependencies dependencies)
        : base(dependencies)
    {
        // The provider is a singleton, so these translators are built once and shared by every
        // context. They hold only this factory and must keep no per-query state.
        var sqlExpressionFactory = dependencies.SqlExpressionFactory;

        // These are placed ahead of the base relational translators. The first non-null result
        // wins, so when two translators here match the same method, the earlier one in the list is
        // used.
        AddTranslators(
            new IMethodCallTranslator[]
            {
                new ZenConvertTranslator(sqlExpressionFactory),
                new ZenDateTimeMethodTranslator(sqlExpressionFactory),
                new ZenDateDiffFunctionsTranslator(sqlExpressionFactory),
                new ZenFullTextSearchFunctionsTranslator(sqlExpressionFactory),
                new ZenIsDateFunctionTranslator(sqlExpressionFactory),
                new ZenMathTranslator(sqlExpressionFactory),
                new ZenNewGuidTranslator(sqlExpressionFactory),
                new ZenObjectToStringTranslator(sqlExpressionFactory),
                new ZenStringMethodTranslator(sqlExpressionFactory)
            });
    }
}
