/*
 * Turns migration operations into Zen DDL on top of EF's relational generator. The top-level
 * Generate routes the two Zen database operations to their own overloads and sends everything else
 * to the base. The base in turn calls the overridden hooks for dropping indexes, index traits and
 * column definitions. The database statements end their command with suppressTransaction, so they
 * run outside the migration transaction. The index-trait and column hooks only append text and
 * leave termination to the base.
 */
using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Migrations.Operations;

namespace Bradenex.EntityFrameworkCore.Zen.Migrations.Internal
{
    /// <summary>
    /// Writes Zen DDL: databases made and dropped over the master connection, identity columns,
    /// PARTIAL and NOT MODIFIABLE indexes, and indexes dropped by table and name.
    /// </summary>
    public class ZenMigrationsSqlGenerator : MigrationsSqlGenerator
    {
        public ZenMigrationsSqlGenerator([NotNull] MigrationsSqlGeneratorDependencies dependencies)
            : base(dependencies)
        {
        }

        protected override void Generate(MigrationOperation operation, IModel? model, MigrationCommandListBuilder builder)
        {
            // The match is on the runtime type, so a subclass of either Zen operation takes the
            // same branch.
            switch (operation)
            {
                case ZenCreateDatabaseOperation createDatabaseOperation:
                    Generate(createDatabaseOperation, model, builder);
                    break;
                case ZenDropDatabaseOperation dropDatabaseOperation:
                    Generate(dropDatabaseOperation, model, builder);
                    break;
                default:
                    // Standard operations go to the base, which dispatches to its own overloads,
                    // including the DropIndex, IndexTraits and ColumnDefinition overrides below.
                    base.Generate(operation, model, builder);
                    break;
            }
        }

        /// <summary>
        /// CREATE DATABASE "name" DICTIONARY_PATH 'dir', outside a transaction.
        /// </summary>
        protected virtual void Generate(
            [NotNull] ZenCreateDatabaseOperation operation,
            [CanBeNull] IModel? model,
            [NotNull] MigrationCommandListBuilder builder)
        {
            builder
                .Append("CREATE DATABASE ")
                .Append(Dependencies.SqlGenerationHelper.DelimitIdentifier(operation.Name));

            // With no DirectoryPath (null or empty) the clause is omitted. With '/tmp/zen' the
            // statement becomes CREATE DATABASE "Shop" DICTIONARY_PATH '/tmp/zen';.
            if (!string.IsNullOrEmpty(operation.DirectoryPath))
            {
                builder
                    .Append(" DICTIONARY_PATH ")
                    .Append(Dependencies.TypeMappingSource.GetMapping(typeof(string)).GenerateSqlLiteral(operation.DirectoryPath));
            }

            // EndCommand with suppressTransaction closes this statement as its own command and
            // marks it to run outside any transaction.
            builder
                .AppendLine(Dependencies.SqlGenerationHelper.StatementTerminator)
                .EndCommand(suppressTransaction: true);
        }

        /// <summary>
        /// DROP DATABASE "name" DELETE FILES, outside a transaction.
        /// </summary>
        protected virtual void Generate(
            [NotNull] ZenDropDatabaseOperation operation,
            [CanBeNull] IModel? model,
            [NotNull] MigrationCommandListBuilder builder)
            => builder
                .Append("DROP DATABASE ")
                .Append(Dependencies.SqlGenerationHelper.DelimitIdentifier(operation.Name))
                .Append(" DELETE FILES")
                .AppendLine(Dependencies.SqlGenerationHelper.StatementTerminator)
                .EndCommand(suppressTransaction: true);

        /// <summary>
        /// DROP INDEX "table"."index".
        /// </summary>
        protected override void Generate(
            DropIndexOperation operation,
            IModel? model,
            MigrationCommandListBuilder builder,
            bool terminate = true)
        {
            // Zen names an index by table and index, and operation.Schema is never written. For
            // example: DROP INDEX "Products"."IX_Products_CategoryId". The null-forgiving operator
            // only silences the compiler, so the operation's Table must be set.
            builder
                .Append("DROP INDEX ")
                .Append(Dependencies.SqlGenerationHelper.DelimitIdentifier(operation.Table!))
                .Append(".")
                .Append(Dependencies.SqlGenerationHelper.DelimitIdentifier(operation.Name));

            // When terminate is false, neither the terminator nor EndStatement is written, so the
            // caller must finish the statement.
            if (terminate)
            {
                builder.AppendLine(Dependencies.SqlGenerationHelper.StatementTerminator);
                // EndStatement ends the command, so the next operation starts a new one.
                EndStatement(builder);
            }
        }

        /// <summary>
        /// PARTIAL and NOT MODIFIABLE, in that order, between UNIQUE and INDEX.
        /// </summary>
        protected override void IndexTraits(MigrationOperation operation, IModel? model, MigrationCommandListBuilder builder)
        {
            // The "is true" pattern matches only a boxed true, so a missing or false annotation
            // adds nothing. The trailing space matters because the base appends INDEX straight
            // after these traits. With both traits set on a unique index, the output reads CREATE
            // UNIQUE PARTIAL NOT MODIFIABLE INDEX.
            if (operation["Zen:Partial"] is true)
            {
                builder.Append("PARTIAL ");
            }

            if (operation["Zen:Not Modifiable"] is true)
            {
                builder.Append("NOT MODIFIABLE ");
            }
        }

        /// <summary>
        /// An identity column gets the Zen identity type of its size.
        /// </summary>
        protected override void ColumnDefinition(
            string? schema,
            string table,
            string name,
            ColumnOperation operation,
            IModel? model,
            MigrationCommandListBuilder builder)
        {
            // The annotation comes from ZenAnnotationProvider. Any column without IdentityColumn
            // is written entirely by the base.
            if (operation["Zen:ValueGenerationStrategy"] is not ZenValueGenerationStrategy.IdentityColumn)
            {
                base.ColumnDefinition(schema, table, name, operation, model, builder);
                return;
            }

            // An identity column is written as only its name, an identity type chosen from its CLR
            // type, and its nullability. The operation's ColumnType, default value and computed
            // SQL are not emitted on this path. For example, an int Id that is not nullable
            // becomes "Id" IDENTITY NOT NULL.
            builder
                .Append(Dependencies.SqlGenerationHelper.DelimitIdentifier(name))
                .Append(" ")
                .Append(GetIdentityType(operation.ClrType))
                .Append(operation.IsNullable ? " NULL" : " NOT NULL");
        }

        /// <summary>
        /// The Nullable wrapper is removed first, so long? gives BIGIDENTITY just like long. short
        /// gives SMALLIDENTITY, and every other type, int and byte included, gives IDENTITY.
        /// </summary>
        private static string GetIdentityType(Type clrType)
        {
            clrType = clrType.UnwrapNullableType();

            return clrType == typeof(short)
                ? "SMALLIDENTITY"
                : clrType == typeof(long)
                    ? "BIGIDENTITY"
                    : "IDENTITY";
        }
    }
}
