/*
 * Builds a migration SQL script in which the revert commands and the apply commands are each
 * wrapped in a generated stored procedure that is created, called and then dropped. The whole
 * script sits between an opening marker line and a closing brace. The constructor passes every
 * service to the base Migrator and keeps four of them for script generation. GenerateScript works
 * out which migrations count as already applied from fromMigration. It then lets the base
 * PopulateMigrations split the work into reverts and applies, and writes down commands before up
 * commands into one IndentedStringBuilder.
 */
using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Utilities;


namespace Bradenex.EntityFrameworkCore.Zen.Migrations.Internal
{
    /// <summary>
    ///     Provides a Zen implementation of <see cref="IMigrator" />
    /// </summary>
    public class ZenMigrator : Migrator
    {
        /// <summary>
        /// Kept for GenerateScript; the same instances are also handed to the base constructor.
        /// </summary>
        private readonly IMigrationsAssembly _migrationsAssembly;
        private readonly IHistoryRepository _historyRepository;
        private readonly ISqlGenerationHelper _sqlGenerationHelper;
        private readonly IDiagnosticsLogger<DbLoggerCategory.Migrations> _logger;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ZenMigrator" /> class.
        /// </summary>
        /// <param name="migrationsAssembly"> The migrations assembly. </param>
        /// <param name="historyRepository"> The history repository. </param>
        /// <param name="databaseCreator"> The database creator. </param>
        /// <param name="migrationsSqlGenerator"> The migrations SQL generator. </param>
        /// <param name="rawSqlCommandBuilder"> The raw SQL command builder. </param>
        /// <param name="modelRuntimeInitializer"> The model runtime initializer. </param>
        /// <param name="logger"> The logger. </param>
        /// <param name="migrationCommandExecutor"> The migration command executor. </param>
        /// <param name="connection"> The connection. </param>
        /// <param name="sqlGenerationHelper"> The SQL generation helper. </param>
        /// <param name="currentContext"> The current context. </param>
        /// <param name="commandLogger"> The command logger. </param>
        /// <param name="databaseProvider"> The database provider. </param>
        public ZenMigrator(
            [NotNull] IMigrationsAssembly migrationsAssembly,
            [NotNull] IHistoryRepository historyRepository,
            [NotNull] IDatabaseCreator databaseCreator,
            [NotNull] IMigrationsSqlGenerator migrationsSqlGenerator,
            [NotNull] IRawSqlCommandBuilder rawSqlCommandBuilder,
            [NotNull] IModelRuntimeInitializer modelRuntimeInitializer,
            [NotNull] IMigrationCommandExecutor migrationCommandExecutor,
            [NotNull] IRelationalConnection connection,
            [NotNull] ISqlGenerationHelper sqlGenerationHelper,
            [NotNull] ICurrentDbContext currentContext,
            [NotNull] IDiagnosticsLogger<DbLoggerCategory.Migrations> logger,
            [NotNull] IRelationalCommandDiagnosticsLogger commandLogger,
            [NotNull] IDatabaseProvider databaseProvider)
            : base(
                migrationsAssembly,
                historyRepository,
                databaseCreator,
                migrationsSqlGenerator,
                rawSqlCommandBuilder,
                migrationCommandExecutor,
                connection,
                sqlGenerationHelper,
                currentContext,
                modelRuntimeInitializer,
                logger,
                commandLogger,
                databaseProvider)
        {
            // These checks run after the base constructor has already received the arguments, and
            // only the four services stored here are checked.
            Check.NotNull(migrationsAssembly, nameof(migrationsAssembly));
            Check.NotNull(historyRepository, nameof(historyRepository));
            Check.NotNull(sqlGenerationHelper, nameof(sqlGenerationHelper));
            Check.NotNull(logger, nameof(logger));

            _migrationsAssembly = migrationsAssembly;
            _historyRepository = historyRepository;
            _sqlGenerationHelper = sqlGenerationHelper;
            _logger = logger;
        }

        /// <summary>
        /// Overrides the base script generation so the commands are emitted inside procedures. The
        /// from and to arguments are migration names or ids, as accepted by the base Migrator.
        /// </summary>
        public override string GenerateScript(string fromMigration = null, string toMigration = null, MigrationsSqlGenerationOptions options = MigrationsSqlGenerationOptions.Default)
        {
            // When set, every command is guarded by a history-table check for its migration id, so
            // rerunning the script skips work already done.
            var idempotent = options.HasFlag(MigrationsSqlGenerationOptions.Idempotent);

            IEnumerable<string> appliedMigrationEntries;
            // A null, empty or InitialDatabase start means no migration counts as applied, so the
            // script begins from an empty database.
            if (string.IsNullOrEmpty(fromMigration)
                || fromMigration == Migration.InitialDatabase)
            {
                appliedMigrationEntries = Enumerable.Empty<string>();
            }
            else
            {
                var fromMigrationId = _migrationsAssembly.GetMigrationId(fromMigration);
                // Treats every migration whose id sorts at or before the start id, ignoring case,
                // as applied. For ids A_1, B_2, C_3 and a start of B_2, the applied set is A_1 and
                // B_2. The query is lazy and is evaluated inside PopulateMigrations.
                appliedMigrationEntries = _migrationsAssembly.Migrations
                    .Where(t => string.Compare(t.Key, fromMigrationId, StringComparison.OrdinalIgnoreCase) <= 0)
                    .Select(t => t.Key);
            }

            // The base method compares the applied set with toMigration and fills both lists;
            // actualFromMigration is the migration that will be current once all reverts are done.
            PopulateMigrations(
                appliedMigrationEntries,
                toMigration,
                out var migrationsToApply,
                out var migrationsToRevert,
                out var actualFromMigration);

            // Procedure names combine this instance's hash code with a hash of the current time,
            // so separate scripts are less likely to reuse a name.
            var instanceHash = GetHashCode().ToString();
            var currentTimeHash = Math.Abs(DateTime.Now.GetHashCode()).ToString();
            var builder = new IndentedStringBuilder();

            // Opening line of the enclosed script body; it is matched by the closing brace
            // appended before returning.
            builder.AppendLine(@"$DQB$ {");


            var prcName_Down = "PSQLDRP_" + instanceHash + "_" + currentTimeHash;
            // The down procedure is only declared when there is at least one migration to revert.
            if (migrationsToRevert.Count > 0)
                builder.AppendLine("CREATE PROCEDURE " + prcName_Down + "()  AS BEGIN ATOMIC");

            for (var i = 0; i < migrationsToRevert.Count; i++)
            {
                var downMigration = migrationsToRevert[i];
                // Each reverted migration is paired with the one that becomes current after it.
                // For reverts [C, B] and actualFromMigration A, C is paired with B and B with A.
                var nextDownMigration = i != migrationsToRevert.Count - 1
                    ? migrationsToRevert[i + 1]
                    : actualFromMigration;

                _logger.MigrationGeneratingDownScript(
                        this,
                        downMigration,
                        fromMigration,
                        toMigration,
                        idempotent);

                foreach (var command in GenerateDownSql(downMigration, nextDownMigration))
                {
                    if (idempotent)
                    {
                        // Down commands run only if the history table records this migration as
                        // applied.
                        builder.AppendLine(_historyRepository.GetBeginIfExistsScript(downMigration.GetId()));
                        using (builder.Indent())
                        {
                            builder.AppendLines(command.CommandText);
                        }

                        builder.AppendLine(_historyRepository.GetEndIfScript());
                    }
                    else
                    {
                        builder.AppendLine(command.CommandText);
                    }
                }
            }

            // The procedure must be closed before it is called, and it is dropped afterwards so
            // its name is not left behind in the database.
            if (migrationsToRevert.Count > 0)
            {
                builder.AppendLine("END" + _sqlGenerationHelper.StatementTerminator)
                    .AppendLine("CALL " + prcName_Down + "()" + _sqlGenerationHelper.StatementTerminator)
                    .AppendLine("DROP PROCEDURE " + prcName_Down + _sqlGenerationHelper.StatementTerminator);
            }

            var prcName_Up = "PSQLCRT_" + instanceHash + "_" + currentTimeHash;

            // The up procedure is opened when either list has entries. With reverts alone, it is
            // created, called and dropped with an empty body.
            if (migrationsToApply.Count > 0 || migrationsToRevert.Count > 0)
            {
                builder.AppendLine("CREATE PROCEDURE " + prcName_Up + "()  AS BEGIN ATOMIC");
            }

            foreach (var migration in migrationsToApply)
            {
                _logger.MigrationGeneratingUpScript(
                        this,
                        migration,
                        fromMigration,
                        toMigration,
                        idempotent);

                // When starting from an empty database, the history-table creation script is
                // written ahead of each applied migration's commands.
                if (fromMigration == Migration.InitialDatabase || string.IsNullOrEmpty(fromMigration))
                {
                    builder.AppendLine(_historyRepository.GetCreateIfNotExistsScript());
                }

                foreach (var command in GenerateUpSql(migration))
                {
                    if (idempotent)
                    {
                        // Up commands run only if the history table has no row for this migration
                        // id.
                        builder.AppendLine(_historyRepository.GetBeginIfNotExistsScript(migration.GetId()));
                        using (builder.Indent())
                        {
                            builder.AppendLines(command.CommandText);
                        }

                        builder.AppendLine(_historyRepository.GetEndIfScript());
                    }
                    else
                    {
                        builder.AppendLine(command.CommandText);
                    }
                }
            }

            // Closes, calls and drops the up procedure under the same condition used to open it,
            // so every CREATE has a matching END.
            if (migrationsToApply.Count > 0 || migrationsToRevert.Count > 0)
            {
                builder.AppendLine("END" + _sqlGenerationHelper.StatementTerminator)
                    .AppendLine("CALL " + prcName_Up + "()" + _sqlGenerationHelper.StatementTerminator)
                    .AppendLine("DROP PROCEDURE " + prcName_Up + _sqlGenerationHelper.StatementTerminator);
            }

            // Closes the body opened by the marker line.
            builder.AppendLine(@"}");

            // If both lists are empty, the result holds only the opening marker line and the
            // closing brace.
            return builder.ToString();
        }
    }
}
