using System.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage;
using Pervasive.Data.SqlClient;

namespace Bradenex.EntityFrameworkCore.Zen.Storage.Internal
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using JetBrains.Annotations;
    using Microsoft.EntityFrameworkCore.Migrations.Operations;
    using Microsoft.EntityFrameworkCore.Utilities;

    /// <summary>Customized database creator</summary>
    public class ZenDatabaseCreator : RelationalDatabaseCreator
    {
        private readonly IZenConnection _connection;
        private readonly IRawSqlCommandBuilder _rawSqlCommandBuilder;

        /// <summary>
        /// Initializes a new instance of the <see cref="ZenDatabaseCreator" /> class.
        /// </summary>
        /// <param name="dependencies">The core dependencies.</param>
        /// <param name="connection">The Zen connection.</param>
        /// <param name="rawSqlCommandBuilder">The RawSqlCommandBuilder instance to be used.</param>
        public ZenDatabaseCreator(
            [NotNull] RelationalDatabaseCreatorDependencies dependencies,
            [NotNull] IZenConnection connection,
            [NotNull] IRawSqlCommandBuilder rawSqlCommandBuilder)
            : base(dependencies)
        {
            _connection = connection;
            _rawSqlCommandBuilder = rawSqlCommandBuilder;
        }

        /// <summary>
        /// Customized create physical database using connectionstring builder.
        /// </summary>
        public override void Create()
        {
            // CREATE DATABASE runs over the master connection, because the database being created
            // cannot be opened yet.
            using (var masterConnection = _connection.CreateMasterConnection())
            {
                Dependencies.MigrationCommandExecutor
                    .ExecuteNonQuery(CreateCreateOperations(), masterConnection);

                // PSQLException: The database is in exclusive mode. Wait till connection is closed and try again.
                ClearPool();
            }

            // Opening and closing the new database here confirms it can be reached once the pool
            // has been cleared; the result is not used.
            Exists();
        }

        /// <summary>
        /// Customized create physical database using connectionstring builder.
        /// </summary>
        public override async Task CreateAsync(CancellationToken cancellationToken = default)
        {
            using (var masterConnection = _connection.CreateMasterConnection())
            {
                await Dependencies.MigrationCommandExecutor
                    .ExecuteNonQueryAsync(CreateCreateOperations(), masterConnection, cancellationToken);

                // PSQLException: The database is in exclusive mode. Wait till connection is closed and try again.
                ClearPool();
            }

            // Same reachability check as in Create; the result is discarded.
            await ExistsAsync();
        }

        /// <summary>
        ///     <para>
        ///         Determines whether the database contains any tables.
        ///     </para>
        ///     <para>
        ///         This method is typically used to determine whether any schema objects must be created
        ///         when the Entity Framework creates a database.
        ///     </para>
        /// </summary>
        /// <returns> True if the database contains any tables; false otherwise. </returns>
        public override bool HasTables()
            => Dependencies.ExecutionStrategy.Execute<IZenConnection, bool>(_connection, (connection) =>
                (int)CreateHasTablesCommand()
                    .ExecuteScalar(
                        new RelationalCommandParameterObject(
                            connection,
                            null,
                            null,
                            Dependencies.CurrentContext.Context,
                            Dependencies.CommandLogger)) != 0);

        /// <summary>
        ///     <para>
        ///         Determines whether the database contains any tables.
        ///     </para>
        ///     <para>
        ///         This method is typically used to determine whether any schema objects must be created
        ///         when the Entity Framework creates a database.
        ///     </para>
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken" /> to observe while waiting for the task to complete.</param>
        /// <returns>
        ///     A task that represents the asynchronous save operation. The task result
        ///     contains true if the database contains any tables; false otherwise.
        /// </returns>
        public override Task<bool> HasTablesAsync(CancellationToken cancellationToken = default)
            => Dependencies.ExecutionStrategy.ExecuteAsync<IZenConnection, bool>(_connection, async (connection, ct) =>
                (int)await CreateHasTablesCommand()
                    .ExecuteScalarAsync(
                        new RelationalCommandParameterObject(
                            connection,
                            null,
                            null,
                            Dependencies.CurrentContext.Context,
                            Dependencies.CommandLogger), ct) != 0, cancellationToken);

        /// <summary>Check if the physical database exists</summary>
        /// <returns>True if exists.</returns>
        public override bool Exists()
        {
            // Starts as true, so any failure other than the "does not exist" error still counts as
            // existing.
            bool exists = true;

            // The connection is opened directly instead of through the relational connection, so
            // the failing open can be caught as a PsqlException.
            var psqlConnection = (PsqlConnection)_connection.DbConnection;
            var wasOpen = psqlConnection.State == ConnectionState.Open;

            try
            {
                if (psqlConnection.State != ConnectionState.Open)
                {
                    psqlConnection.Open();
                }
            }
            catch (PsqlException ex)
            {
                // Only error -3398 means the database is missing; other PsqlExceptions are
                // swallowed and the method returns true.
                if (IsDoesNotExist(ex))
                {
                    exists = false;
                }
            }
            finally
            {
                // Only a connection opened by this check is closed here; one the caller opened
                // stays open, with its transaction.
                if (!wasOpen && psqlConnection.State == ConnectionState.Open)
                {
                    psqlConnection.Close();
                }
            }

            return exists;
        }

        /// <summary>Check if the physical database exists.</summary>
        /// <param name="cancellationToken">The cancellation token, dumb-ass!</param>
        /// <returns>
        /// The task.
        /// </returns>
        public override Task<bool> ExistsAsync(CancellationToken cancellationToken = new())
        {
            // Runs synchronously; the cancellation token is not observed.
            return Task.FromResult(Exists());
        }

        /// <summary>
        /// Drops the database.
        /// </summary>
        public override void Delete()
        {
            // All pools are emptied first, because an open pooled connection to the database would
            // keep it in use and block the drop.
            ClearAllPools();

            using (var masterConnection = _connection.CreateMasterConnection())
            {
                Dependencies.MigrationCommandExecutor
                    .ExecuteNonQuery(CreateDropCommands(), masterConnection);
            }
        }

        /// <summary>
        /// Drops the database.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token, dumb-ass!</param>
        /// <returns>The task.</returns>
        public override async Task DeleteAsync(CancellationToken cancellationToken = new())
        {
            ClearAllPools();

            using (var masterConnection = _connection.CreateMasterConnection())
            {
                await Dependencies.MigrationCommandExecutor
                    .ExecuteNonQueryAsync(CreateDropCommands(), masterConnection, cancellationToken);
            }
        }

        /// <summary>
        /// The database name goes into a string literal, so single quotes are doubled to keep the
        /// name inside the quotes. A null name leaves empty quotes.
        /// </summary>
        private IRelationalCommand CreateHasTablesCommand()
            => _rawSqlCommandBuilder
                .Build($"SELECT COUNT(*) FROM DBO.FSQLTABLES('{_connection.DbConnection.Database?.Replace("'", "''")}', NULL, 'TABLE')");

        private static bool IsDoesNotExist(PsqlException exception)
        {
            // Only the first error is checked. A null Errors collection gives false.
            return exception.Errors?[0].Number == -3398;
        }

        private IReadOnlyList<MigrationCommand> CreateCreateOperations()
        {
            // Name and file directory are read from the connection string instead of the open
            // connection, because the database does not exist yet.
            var connectionStringBuilder = new PsqlConnectionStringBuilder(_connection.DbConnection.ConnectionString);

            var operation = new ZenCreateDatabaseOperation
            {
                Name = connectionStringBuilder.DatabaseName,
                DirectoryPath = connectionStringBuilder.DbFileDirectoryPath
            };

            return Dependencies.MigrationsSqlGenerator.Generate(new[] { operation });
        }

        private IReadOnlyList<MigrationCommand> CreateDropCommands()
        {
            var databaseName = _connection.DbConnection.Database;
            // Throws when the connection has no database name, so no DROP is generated for an
            // empty target.
            Check.NotNull(databaseName, nameof(databaseName));

            var operations = new MigrationOperation[]
            {
                new ZenDropDatabaseOperation
                {
                    Name = databaseName,
                }
            };

            return Dependencies.MigrationsSqlGenerator.Generate(operations);
        }

        private static void ClearAllPools()
            => PsqlConnection.ClearAllPools();

        /// <summary>
        /// Clears only the pool of this connection string, so the new database is no longer held in
        /// exclusive mode by the connection that created it.
        /// </summary>
        private void ClearPool()
            => PsqlConnection.ClearPool((PsqlConnection)_connection.DbConnection);
    }
}
