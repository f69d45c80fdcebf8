/*
 * Registers the Zen provider's implementations of Entity Framework Core services in a
 * dependency-injection container, so that a context configured for Zen resolves them at runtime. A
 * single extension method passes the collection through the relational services builder. It first
 * adds Zen replacements for relational and core contracts, then the Zen-only services, and finally
 * fills each remaining contract with the relational and core defaults.
 */
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Diagnostics.Internal;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using Microsoft.EntityFrameworkCore.Metadata.Conventions.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Query.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Internal;
using Microsoft.EntityFrameworkCore.Update;
using Microsoft.EntityFrameworkCore.Update.Internal;
using Microsoft.EntityFrameworkCore.Infrastructure.Internal;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.Extensions.DependencyInjection;
using JetBrains.Annotations;
using Bradenex.EntityFrameworkCore.Zen.Infrastructure.Internal;
using Bradenex.EntityFrameworkCore.Zen.Query.Internal;
using Bradenex.EntityFrameworkCore.Zen.Storage.Internal;
using Bradenex.EntityFrameworkCore.Zen.Update.Internal;
using Bradenex.EntityFrameworkCore.Zen.Diagnostics.Internal;
using Bradenex.EntityFrameworkCore.Zen.Migrations.Internal;
using Bradenex.EntityFrameworkCore.Zen.Internal;
using Bradenex.EntityFrameworkCore.Zen.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Utilities;
using Microsoft.Extensions.Logging;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class ZenServiceCollectionExtensions
    {
        /// <summary>
        /// Each step adds a registration only when none exists yet for that contract. Anything the
        /// application registered beforehand therefore wins, and calling this a second time adds
        /// nothing new.
        /// </summary>
        public static IServiceCollection AddEntityFrameworkZen(
            [NotNull] this IServiceCollection serviceCollection)
        {
            // Stops before the container is touched when the collection is null, so no partial
            // registration is left behind.
            Check.NotNull(serviceCollection, nameof(serviceCollection));

            // Lifetimes for the shared contracts come from the builder's own table of known
            // services, so only the implementation type is chosen here. The two factory
            // registrations forward to Zen interfaces. IUpdateSqlGenerator resolves the same
            // singleton as IZenUpdateSqlGenerator, and IRelationalConnection resolves the scoped
            // ZenConnection, so one scope sees a single connection under both names.
            // TryAddCoreServices runs last because its defaults would otherwise occupy those
            // contracts and keep the Zen types out.
            new EntityFrameworkRelationalServicesBuilder(serviceCollection)
                .TryAdd<LoggingDefinitions, ZenLoggingDefinitions>()
                .TryAdd<IDatabaseProvider, DatabaseProvider<ZenOptionsExtension>>()
                .TryAdd<IRelationalTypeMappingSource, ZenTypeMappingSource>()
                .TryAdd<ISqlGenerationHelper, ZenSqlGenerationHelper>()
                .TryAdd<IRelationalAnnotationProvider, ZenAnnotationProvider>()
                .TryAdd<IModelValidator, ZenModelValidator>()
                .TryAdd<IProviderConventionSetBuilder, ZenConventionSetBuilder>()
                .TryAdd<IUpdateSqlGenerator>(p => p.GetRequiredService<IZenUpdateSqlGenerator>())
                .TryAdd<IModificationCommandBatchFactory, ZenModificationCommandBatchFactory>()
                .TryAdd<IRelationalConnection>(p => p.GetService<IZenConnection>())
                .TryAdd<IMigrationsSqlGenerator, ZenMigrationsSqlGenerator>()
                .TryAdd<IRelationalDatabaseCreator, ZenDatabaseCreator>()
                .TryAdd<IMigrator, ZenMigrator>()
                .TryAdd<IHistoryRepository, ZenHistoryRepository>()
                .TryAdd<IExecutionStrategyFactory, ZenExecutionStrategyFactory>()
                .TryAdd<IMethodCallTranslatorProvider, ZenMethodCallTranslatorProvider>()
                .TryAdd<IMemberTranslatorProvider, ZenMemberTranslatorProvider>()
                .TryAdd<IQuerySqlGeneratorFactory, ZenQuerySqlGeneratorFactory>()
                .TryAdd<IQueryTranslationPostprocessorFactory, ZenQueryTranslationPostprocessorFactory>()
                .TryAdd<IRelationalSqlTranslatingExpressionVisitorFactory, ZenSqlTranslatingExpressionVisitorFactory>()
                .TryAdd<IRelationalParameterBasedSqlProcessorFactory, ZenParameterBasedSqlProcessorFactory>()

                .TryAddProviderSpecificServices(
                    b => b
                        .TryAddSingleton<IZenUpdateSqlGenerator, ZenUpdateSqlGenerator>()
                        .TryAddScoped<IZenConnection, ZenConnection>()
                )
                .TryAddCoreServices();

            // Returns the same collection instance so that further registrations can be chained.
            return serviceCollection;
        }
    }
}
