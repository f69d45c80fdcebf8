/*
 * Keeps the EF migrations history table for Zen. It checks whether the table exists through the
 * DBO.FSQLTABLES catalog function for the connection's database, rather than by querying the table
 * itself. The idempotent-script pieces (create if missing, and begin-if and end-if around each
 * migration) are written as IF ... THEN ... END IF; blocks. The table name is the
 * MigrationsHistoryTableName option or __EFHistory. The catalog lookup and the per-migration
 * SELECT use the same name, so they always agree.
 */
using System.Text;
using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage;

namespace Bradenex.EntityFrameworkCore.Zen.Migrations.Internal
{
    /// <summary>
    /// The migrations history in __EFHistory (EF's default name is longer than Zen's 20
    /// characters), with its If scripts in Zen's procedure syntax, since ZenMigrator places them
    /// inside CREATE PROCEDURE ... BEGIN ATOMIC.
    /// </summary>
    public class ZenHistoryRepository : HistoryRepository
    {
        /// <summary>
        /// Used whenever no MigrationsHistoryTableName option is set.
        /// </summary>
        public const string ZenDefaultTableName = "__EFHistory";

        public ZenHistoryRepository([NotNull] HistoryRepositoryDependencies dependencies)
            : base(dependencies)
        {
        }

        protected override string TableName
            => RelationalOptionsExtension.Extract(Dependencies.Options).MigrationsHistoryTableName ?? ZenDefaultTableName;

        /// <summary>
        /// Counts the history table in the catalog of the connection's database.
        /// </summary>
        protected override string ExistsSql
            => "SELECT COUNT(*) FROM " + CatalogTableSql;

        /// <summary>
        /// Requires the scalar to come back as a boxed int; a null or any other boxed type makes
        /// the cast throw. Any count other than zero means the table exists.
        /// </summary>
        protected override bool InterpretExistsResult(object? value)
            => (int)value! != 0;

        public override string GetCreateIfNotExistsScript()
        {
            var builder = new IndentedStringBuilder();

            // For example: IF NOT EXISTS (SELECT * FROM DBO.FSQLTABLES('Shop', '__EFHistory',
            // 'TABLE')) THEN, followed by the indented CREATE TABLE and a closing END IF;.
            builder.Append("IF NOT EXISTS (SELECT * FROM ").Append(CatalogTableSql).AppendLine(") THEN");
            using (builder.Indent())
            {
                // AppendLines indents every line of a multi-line create script under the IF, not
                // just the first.
                builder.AppendLines(GetCreateScript());
            }

            builder.AppendLine("END IF;");

            return builder.ToString();
        }

        /// <summary>
        /// Each per-migration opening must be closed with GetEndIfScript, or the generated script
        /// stays inside an open IF.
        /// </summary>
        public override string GetBeginIfNotExistsScript(string migrationId)
            => "IF NOT EXISTS (" + SelectMigrationSql(migrationId) + ") THEN";

        public override string GetBeginIfExistsScript(string migrationId)
            => "IF EXISTS (" + SelectMigrationSql(migrationId) + ") THEN";

        /// <summary>
        /// The trailing newline makes the next statement start on its own line.
        /// </summary>
        public override string GetEndIfScript()
            => "END IF;" + Environment.NewLine;

        /// <summary>
        /// DBO.FSQLTABLES('database', 'history table', 'TABLE').
        /// </summary>
        private string CatalogTableSql
        {
            get
            {
                // Names are written as string literals through the string type mapping, so a quote
                // inside a name is escaped rather than ending the literal.
                var stringTypeMapping = Dependencies.TypeMappingSource.GetMapping(typeof(string));

                return new StringBuilder()
                    .Append("DBO.FSQLTABLES(")
                    .Append(stringTypeMapping.GenerateSqlLiteral(Dependencies.Connection.DbConnection.Database))
                    .Append(", ")
                    .Append(stringTypeMapping.GenerateSqlLiteral(TableName))
                    .Append(", 'TABLE')")
                    .ToString();
            }
        }

        /// <summary>
        /// Selects the history row whose MigrationId column equals the given ID, with the table and
        /// column names delimited and the ID written as a string literal.
        /// </summary>
        private string SelectMigrationSql(string migrationId)
        {
            var stringTypeMapping = Dependencies.TypeMappingSource.GetMapping(typeof(string));

            return new StringBuilder()
                .Append("SELECT * FROM ")
                .Append(SqlGenerationHelper.DelimitIdentifier(TableName, TableSchema))
                .Append(" WHERE ")
                .Append(SqlGenerationHelper.DelimitIdentifier(MigrationIdColumnName))
                .Append(" = ")
                .Append(stringTypeMapping.GenerateSqlLiteral(migrationId))
                .ToString();
        }
    }
}
