using System;
using Bradenex.EntityFrameworkCore.Zen.Infrastructure.Internal;
using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Utilities;
using System.Data.Common;

namespace Microsoft.EntityFrameworkCore
{
    public static class ZenDbContextOptionsExtensions
    {
        /// <summary>
        /// Reuses any Zen extension already on the builder, so earlier Zen settings survive and
        /// only the connection string is replaced.
        /// </summary>
        public static DbContextOptionsBuilder UseZen(
            [NotNull] this DbContextOptionsBuilder optionsBuilder,
            [NotNull] string connectionString,
            [CanBeNull] Action<ZenDbContextOptionsBuilder> ZenOptionsAction = null)
        {

            // The With method returns a copy, so the result must be written back with
            // AddOrUpdateExtension to take effect.
            var extension = (ZenOptionsExtension)GetOrCreateExtension(optionsBuilder)
                .WithConnectionString(connectionString);

            ((IDbContextOptionsBuilderInfrastructure)optionsBuilder).AddOrUpdateExtension(extension);

            // Warnings are set after the extension is stored so both updates land on the builder's
            // current options.
            ConfigureWarnings(optionsBuilder);

            // The optional action runs last, so its settings apply on top of the connection
            // configured above.
            ZenOptionsAction?.Invoke(new ZenDbContextOptionsBuilder(optionsBuilder));

            return optionsBuilder;
        }


        /// <summary>
        /// Leaves ownership with the caller: the context will not dispose this connection.
        /// </summary>
        public static DbContextOptionsBuilder UseZen(
            [NotNull] this DbContextOptionsBuilder optionsBuilder,
            [NotNull] DbConnection connection,
            [CanBeNull] Action<ZenDbContextOptionsBuilder> zenOptionsAction = null)
        {
            return optionsBuilder.UseZen(connection, contextOwnsConnection: false, zenOptionsAction: zenOptionsAction);
        }

        /// <summary>
        /// When contextOwnsConnection is true the context takes over disposing the connection.
        /// </summary>
        public static DbContextOptionsBuilder UseZen(
            this DbContextOptionsBuilder optionsBuilder,
            DbConnection connection,
            bool contextOwnsConnection,
            [CanBeNull] Action<ZenDbContextOptionsBuilder> zenOptionsAction = null)
        {
            // Only the connection is null-checked; a null builder fails on its first use below.
            Check.NotNull(connection, nameof(connection));

            var extension = (ZenOptionsExtension)GetOrCreateExtension(optionsBuilder)
                .WithConnection(connection, contextOwnsConnection);

            ((IDbContextOptionsBuilderInfrastructure)optionsBuilder).AddOrUpdateExtension(extension);

            ConfigureWarnings(optionsBuilder);

            zenOptionsAction?.Invoke(new ZenDbContextOptionsBuilder(optionsBuilder));

            return optionsBuilder;
        }




        /// <summary>
        ///     Configures the context to connect to a Zen database using the given connection string.
        /// </summary>
        /// <param name="optionsBuilder"> The builder being used to configure the context. </param>
        /// <param name="connectionString"> The connection string of the database to connect to. </param>
        /// <param name="ZenOptionsAction">An optional action to allow additional Zen-specific configuration.</param>
        /// <returns> The options builder so that further configuration can be chained. </returns>
        public static DbContextOptionsBuilder<TContext> UseZen<TContext>(
            [NotNull] this DbContextOptionsBuilder<TContext> optionsBuilder,
            [NotNull] string connectionString,
            [CanBeNull] Action<ZenDbContextOptionsBuilder> ZenOptionsAction = null)
            where TContext : DbContext
            => (DbContextOptionsBuilder<TContext>)UseZen(
                (DbContextOptionsBuilder)optionsBuilder, connectionString, ZenOptionsAction);

        /// <summary>
        ///     <para>
        ///         Configures the context to connect to a Zen database using an existing
        ///         <see cref="System.Data.Common.DbConnection"/>, either opened or closed.
        ///     </para>
        ///     <para>
        ///         This method does not take ownership of the <see cref="System.Data.Common.DbConnection" />.
        ///         This means that it must be disposed by application code.
        ///     </para>
        /// </summary>
        /// <param name="optionsBuilder"> The builder being used to configure the context. </param>
        /// <param name="connection"> An existing connection to use to connect to the database. </param>
        /// <param name="ZenOptionsAction">An optional action to allow additional Zen-specific configuration.</param>
        /// <returns> The options builder so that further configuration can be chained. </returns>
        public static DbContextOptionsBuilder<TContext> UseZen<TContext>(
            [NotNull] this DbContextOptionsBuilder<TContext> optionsBuilder,
            [NotNull] DbConnection connection,
            [CanBeNull] Action<ZenDbContextOptionsBuilder> ZenOptionsAction = null)
            where TContext : DbContext
            => (DbContextOptionsBuilder<TContext>)UseZen(
                (DbContextOptionsBuilder)optionsBuilder, connection, ZenOptionsAction);

        /// <summary>
        /// Starts from the existing extension when present, otherwise from a fresh default.
        /// </summary>
        private static ZenOptionsExtension GetOrCreateExtension(DbContextOptionsBuilder optionsBuilder)
            => optionsBuilder.Options.FindExtension<ZenOptionsExtension>()
               ?? new ZenOptionsExtension();

        /// <summary>
        /// Ignores the ambient transaction warning unless the application already set an explicit
        /// behavior for it, since TryWithExplicit keeps an existing choice.
        /// </summary>
        private static void ConfigureWarnings(DbContextOptionsBuilder optionsBuilder)
        {
            // The core extension may not exist yet on a new builder, so a default one is created.
            var coreOptionsExtension
                = optionsBuilder.Options.FindExtension<CoreOptionsExtension>()
                  ?? new CoreOptionsExtension();

            // WithWarningsConfiguration returns a new extension; the cast restores the concrete
            // type for AddOrUpdateExtension.
            coreOptionsExtension
                = ((CoreOptionsExtension)coreOptionsExtension.WithWarningsConfiguration(
                    coreOptionsExtension.WarningsConfiguration
                        .TryWithExplicit(RelationalEventId.AmbientTransactionWarning, WarningBehavior.Ignore)));
            ((IDbContextOptionsBuilderInfrastructure)optionsBuilder).AddOrUpdateExtension(coreOptionsExtension);
        }
    }
}
