/*
 * Builds an EF Core scaffolding DatabaseModel by querying the database's catalog functions
 * (DBO.FSQLTABLES, FSQLCOLUMNS, FSQLPRIMARYKEYS, FSQLFOREIGNKEYS) and the PSP_INDEXES procedure
 * over one connection. Create opens the connection when needed and calls GetTables, which lists
 * tables and views and then fills them in a fixed order: columns first, then primary keys, indexes
 * and foreign keys, because the last three resolve names against columns and tables the earlier
 * steps created. Table-name filters and the database name are spliced into SQL text as quoted
 * literals with embedded single quotes doubled. Raw catalog values are normalised on the way: type
 * names are lowercased and given length, precision or scale suffixes, default expressions lose
 * outer quotes and parentheses, and delete-rule codes become referential actions.
 */
using JetBrains.Annotations;
using Bradenex.EntityFrameworkCore.Zen.Internal;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Scaffolding;
using Microsoft.EntityFrameworkCore.Scaffolding.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Pervasive.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace Bradenex.EntityFrameworkCore.Zen.Scaffolding.Internal
{
    public class ZenDatabaseModelFactory : DatabaseModelFactory
    {
        /// <summary>
        /// Receives a TableFound, ColumnFound, PrimaryKeyFound, IndexFound or ForeignKeyFound event
        /// for each catalog object read, before that object is built.
        /// </summary>
        private readonly IDiagnosticsLogger<Microsoft.EntityFrameworkCore.DbLoggerCategory.Scaffolding> _logger;
        private readonly IRelationalTypeMappingSource _typeMappingSource;
        /// <summary>
        /// Lowercased type names whose store type gets a "(scale)" suffix, but only when the
        /// catalog reports a scale above zero; lookups match because GetColumns lowercases
        /// TYPE_NAME before GetStoreType checks these sets.
        /// </summary>
        private readonly ISet<string> _dateTimePrecisionTypes = new HashSet<string>(["Timestamp".ToLower(), "Timestamp2".ToLower(), "AutoTimestamp".ToLower()]);
        /// <summary>
        /// Lowercased type names that get "(LENGTH)" appended by GetStoreType.
        /// </summary>
        private readonly ISet<string> _maxLengthRequiredTypes = new HashSet<string>(["Binary".ToLower(), "Char".ToLower(), "VarChar".ToLower(), "NChar".ToLower(), "NVarChar".ToLower()]);
        /// <summary>
        /// Lowercased type names that get "(precision,scale)"; GetStoreType checks this set first.
        /// </summary>
        private readonly ISet<string> _lengthAndPrecisionRequiredTypes = new HashSet<string>(["Numeric".ToLower(), "NumericSA".ToLower(), "NumericSTS".ToLower()]);
        public ZenDatabaseModelFactory(
            [NotNull] IDiagnosticsLogger<Microsoft.EntityFrameworkCore.DbLoggerCategory.Scaffolding> logger,
            IRelationalTypeMappingSource typeMappingSource
            )
        {
            _logger = logger;
            _typeMappingSource = typeMappingSource;
        }

        /// <summary>
        /// Owns the connection it creates: the using block disposes it after the model is built,
        /// whether or not building throws.
        /// </summary>
        public override DatabaseModel Create(string connectionString, DatabaseModelFactoryOptions options)
        {
            using (var connection = new PsqlConnection(connectionString))
                return Create(connection, options);
        }

        /// <summary>
        /// Leaves the connection in the state it was found: a closed connection is opened and then
        /// closed in the finally block, while one the caller already opened stays open afterwards.
        /// </summary>
        public override DatabaseModel Create(DbConnection connection, DatabaseModelFactoryOptions options)
        {
            var databaseModel = new DatabaseModel();

            var connectionStartedOpen = connection.State == ConnectionState.Open;
            if (!connectionStartedOpen)
            {
                connection.Open();
            }

            try
            {
                databaseModel.DatabaseName = connection.Database;

                foreach (var table in GetTables(connection, options.Tables))
                {
                    // Each table is linked back to the new model through its Database property
                    // before being added to it.
                    table.Database = databaseModel;
                    databaseModel.Tables.Add(table);
                }

                return databaseModel;
            }
            finally
            {
                if (!connectionStartedOpen)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Sends one query that unions the TABLE and VIEW rows of the catalog function, then reads
        /// each row into a DatabaseTable or DatabaseView for the four follow-up passes to fill.
        /// Example with filter ["Orders","Lines"]: the table branch ends with "AND TABLE_NAME IN
        /// ('Orders','Lines')" after the history-table condition, and the view branch gets "WHERE
        /// TABLE_NAME IN (...)". With a null or empty filter neither branch gets a name condition.
        /// </summary>
        internal IEnumerable<DatabaseTable> GetTables(DbConnection connection, IEnumerable<string> tablesFilter)
        {
            using var command = connection.CreateCommand();

            var tables = new List<DatabaseTable>();
            var commandText = new StringBuilder();

            commandText
                .AppendLine("SELECT TABLE_NAME, TABLE_TYPE ")
                .AppendLine($"FROM DBO.FSQLTABLES('{EscapeLiteral(connection.Database)}', NULL, 'TABLE') ")
                .AppendLine($"WHERE {FilterOutHistoryTable()}");

            ApplyFilter(tablesFilter, commandText);

            commandText
                .AppendLine("UNION ")
                .AppendLine("SELECT TABLE_NAME, TABLE_TYPE ")
                .AppendLine($"FROM DBO.FSQLTABLES('{EscapeLiteral(connection.Database)}', NULL, 'VIEW') ");

            // isFirstCondition is true here because the view branch has no WHERE clause yet; only
            // the table branch excludes the history table.
            ApplyFilter(tablesFilter, commandText, true);

            command.CommandText = commandText.ToString();

            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                var name = reader.GetValueOrDefault<string>("TABLE_NAME");
                var type = reader.GetValueOrDefault<string>("TABLE_TYPE");

                _logger.TableFound(name);

                // Any TABLE_TYPE other than exactly "TABLE" is treated as a view.
                var table = type == "TABLE" ? new DatabaseTable() : new DatabaseView();
                table.Name = name;

                tables.Add(table);
            }

            // Primary keys, indexes and foreign keys look up columns in table.Columns, so
            // GetColumns must run before them.
            GetColumns(connection, tables, tablesFilter);
            GetPrimaryKeys(connection, tables);
            GetIndexes(connection, tables, tablesFilter);
            GetForeignKeys(connection, tables);

            return tables;
        }

        /// <summary>
        /// Fetches every column of the database in one query, skipping table names that contain X$
        /// and the history table, and applies the same name filter as GetTables so the two sets of
        /// tables agree. Rows are grouped by TABLE_NAME and each group's columns are attached to
        /// its table.
        /// </summary>
        internal void GetColumns(DbConnection connection, IReadOnlyList<DatabaseTable> tables, IEnumerable<string> tableFilter)
        {
            using var command = connection.CreateCommand();

            var commandText = new StringBuilder();
            commandText
                .AppendLine("SELECT TABLE_NAME, COLUMN_NAME, ORDINAL_POSITION, TYPE_NAME, LENGTH, PRECISION, SCALE, IS_NULLABLE, COLUMN_DEF, REMARKS ")
                .AppendLine($"FROM DBO.FSQLCOLUMNS('{EscapeLiteral(connection.Database)}', NULL, NULL) ")
                .AppendLine("WHERE POSITION('X$',TABLE_NAME) = 0 ")
                .AppendLine($"AND {FilterOutHistoryTable()}");

            ApplyFilter(tableFilter, commandText);

            command.CommandText = commandText.ToString();

            using var reader = command.ExecuteReader();
            foreach (var tableColumns in reader.Cast<DbDataRecord>()
                         .GroupBy(ddr => ddr.GetValueOrDefault<string>("TABLE_NAME")))
            {
                var tableName = tableColumns.Key;
                // Single throws unless exactly one loaded table has this exact name, so every
                // table named in the column rows must have come back from GetTables with identical
                // spelling.
                var table = tables.Single(t => t.Name == tableName);
                foreach (var dataRecord in tableColumns)
                {
                    var columnName = dataRecord.GetValueOrDefault<string>("COLUMN_NAME");
                    var ordinalPosition = dataRecord.GetValueOrDefault<int>("ORDINAL_POSITION");
                    // Lowercasing here is what lets GetStoreType match its lowercase sets; the
                    // identity comparisons below ignore case anyway.
                    var dataTypeName = dataRecord.GetValueOrDefault<string>("TYPE_NAME").ToLower();
                    var maxLength = dataRecord.GetValueOrDefault<int>("LENGTH");
                    var precision = dataRecord.GetValueOrDefault<int>("PRECISION");
                    var scale = dataRecord.GetValueOrDefault<short>("SCALE");
                    var nullable = dataRecord.GetValueOrDefault<string>("IS_NULLABLE").Equals("YES", StringComparison.OrdinalIgnoreCase);
                    // Columns of the three identity types are marked ValueGenerated.OnAdd; all
                    // others get null.
                    var autoincrement =
                        dataTypeName.Equals("SmallIdentity", StringComparison.OrdinalIgnoreCase) ||
                        dataTypeName.Equals("Identity", StringComparison.OrdinalIgnoreCase) ||
                        dataTypeName.Equals("BigIdentity", StringComparison.OrdinalIgnoreCase);
                    var defaultValue = dataRecord.GetValueOrDefault<string>("COLUMN_DEF");
                    var comments = dataRecord.GetValueOrDefault<string>("REMARKS");
                    
                    // The logger receives the raw COLUMN_DEF text; cleanup by FilterClrDefaults
                    // happens only afterwards.
                    _logger.ColumnFound(
                        tableName,
                        columnName,
                        ordinalPosition,
                        dataTypeName,
                        maxLength,
                        precision,
                        scale,
                        nullable,
                        autoincrement,
                        defaultValue);

                    // Example: "numeric" with precision 10 and scale 2 gives "numeric(10,2)";
                    // "varchar" with LENGTH 50 gives "varchar(50)".
                    var storeType = GetStoreType(dataTypeName, maxLength, precision, scale);

                    defaultValue = FilterClrDefaults(dataTypeName, defaultValue);

                    var column = new DatabaseColumn
                    {
                        Table = table,
                        Name = columnName,
                        StoreType = storeType,
                        IsNullable = nullable,
                        DefaultValueSql = defaultValue,
                        Comment = comments,
                        ValueGenerated = autoincrement ? ValueGenerated.OnAdd : null,
                    };

                    table.Columns.Add(column);
                }
            }
        }

        /// <summary>
        /// Runs one catalog query per table, so round trips grow with the table count. Rows are
        /// grouped by PK_NAME and each group's COLUMN_NAME values, in reader order, become the key
        /// columns.
        /// </summary>
        internal void GetPrimaryKeys(DbConnection connection, IReadOnlyList<DatabaseTable> tables)
        {
            foreach (var table in tables)
            {
                using var command = connection.CreateCommand();

                command.CommandText = $"SELECT PK_NAME, COLUMN_NAME FROM DBO.FSQLPRIMARYKEYS('{EscapeLiteral(connection.Database)}', '{EscapeLiteral(table.Name)}')";

                using var reader = command.ExecuteReader();
                foreach (var pks in reader.Cast<DbDataRecord>()
                             .GroupBy(x => x.GetValueOrDefault<string>("PK_NAME")))
                {
                    var primaryKey = new DatabasePrimaryKey
                    {
                        Table = table,
                        Name = pks.Key
                    };

                    _logger.PrimaryKeyFound(pks.Key, table.Name);

                    foreach (var columnName in pks.Select(x => x.GetValueOrDefault<string>("COLUMN_NAME")))
                    {
                        // An exact-case name match is tried first; the case-insensitive search
                        // runs only when that finds nothing.
                        var column =
                            table.Columns.FirstOrDefault(c => c.Name == columnName)
                            ?? table.Columns.FirstOrDefault(c => c.Name.Equals(columnName, StringComparison.OrdinalIgnoreCase));
                        
                        primaryKey.Columns.Add(column);
                    }

                    // Assigned once per PK_NAME group, so if several names came back the last
                    // group read becomes the key.
                    table.PrimaryKey = primaryKey;
                }
            }
        }

        /// <summary>
        /// Calls PSP_INDEXES once for the whole database and filters in memory: table names
        /// starting with X$ and the history table (any case) are dropped, and a non-empty table
        /// filter keeps only names matching it without regard to case. Rows are grouped by table,
        /// then by index name with its flags, and each group becomes one DatabaseIndex whose
        /// columns follow row order.
        /// </summary>
        internal void GetIndexes(DbConnection connection, IReadOnlyList<DatabaseTable> tables, IEnumerable<string> tableFilter)
        {
            using var command = connection.CreateCommand();

            command.CommandText = @"CALL PSP_INDEXES('" + EscapeLiteral(connection.Database) + "', NULL)";

            using var reader = command.ExecuteReader();
            IEnumerable<DbDataRecord> indexColumnRecords = reader.Cast<DbDataRecord>().Where(x => !x.GetValueOrDefault<string>("TABLE_NAME").StartsWith("X$") && !x.GetValueOrDefault<string>("TABLE_NAME").Equals("__EFHistory", StringComparison.OrdinalIgnoreCase));
            if (tableFilter != null && tableFilter.Count() > 0)
            {
                indexColumnRecords = indexColumnRecords.Where(x => tableFilter.Any(y => y.Equals(x.GetValueOrDefault<string>("TABLE_NAME"), StringComparison.OrdinalIgnoreCase)));
            }

            foreach (var tableIndexes in indexColumnRecords.GroupBy(ddr => ddr.GetValueOrDefault<string>("TABLE_NAME")))
            {
                var tableName = tableIndexes.Key;
                // As in GetColumns, every surviving table name must match exactly one loaded
                // table, or Single throws.
                var table = tables.Single(t => t.Name == tableName);

                // Any UPDATABLE value other than "YES" (ignoring case) makes the index read-only,
                // and any DUPLICATES_ALLOWED value other than "YES" makes it unique. Because both
                // flags are part of the key, rows of one index name with differing flag values
                // form separate indexes with the same name.
                foreach (var idxGroup in tableIndexes.GroupBy(ddr => new
                         {
                             INDEX_NAME = ddr.GetValueOrDefault<string>("INDEX_NAME"),
                             IS_READ_ONLY = !ddr.GetValueOrDefault<string>("UPDATABLE").Equals("YES", StringComparison.OrdinalIgnoreCase),
                             IS_UNIQUE = !ddr.GetValueOrDefault<string>("DUPLICATES_ALLOWED").Equals("YES", StringComparison.OrdinalIgnoreCase)
                         })
                         .ToArray())
                {
                    _logger.IndexFound(idxGroup.Key.INDEX_NAME, tableName, idxGroup.Key.IS_UNIQUE);

                    var index = new DatabaseIndex
                    {
                        Table = table,
                        Name = idxGroup.Key.INDEX_NAME,
                        IsUnique = idxGroup.Key.IS_UNIQUE,
                        Filter = null
                    };

                    // Non-updatable indexes carry the annotation "Zen:Not Modifiable" set to true;
                    // updatable ones get no annotation.
                    if (idxGroup.Key.IS_READ_ONLY)
                    {
                        index["Zen:Not Modifiable"] = true;
                    }

                    foreach (var dataRecord in idxGroup)
                    {
                        var columnName = dataRecord.GetValueOrDefault<string>("COLUMN_NAME");
                        
                        var column =
                            table.Columns.FirstOrDefault(c => c.Name == columnName) 
                            ?? table.Columns.FirstOrDefault(c => c.Name.Equals(columnName, StringComparison.OrdinalIgnoreCase));
                        
                        index.Columns.Add(column);
                    }

                    table.Indexes.Add(index);
                }
            }
        }

        /// <summary>
        /// Queries foreign keys with the current table as the second argument and treats that table
        /// as the principal, while FKTABLE_NAME in each row names the dependent table. Rows are
        /// grouped by key name, dependent table and delete rule, giving one DatabaseForeignKey per
        /// group with dependent and principal columns paired in row order.
        /// </summary>
        internal void GetForeignKeys(DbConnection connection, IReadOnlyList<DatabaseTable> tables)
        {
            foreach (var table in tables)
            {
                using var command = connection.CreateCommand();

                command.CommandText =
                    new StringBuilder()
                        .AppendLine("SELECT FK_NAME, FKTABLE_NAME, DELETE_RULE, FKCOLUMN_NAME, PKCOLUMN_NAME ")
                        .AppendLine($"FROM DBO.FSQLFOREIGNKEYS('{EscapeLiteral(connection.Database)}', '{EscapeLiteral(table.Name)}',NULL)")
                        .ToString();

                using var reader = command.ExecuteReader();
                foreach (var fks in reader.Cast<DbDataRecord>().GroupBy(ddr => new
                         {
                             FK_NAME = ddr.GetValueOrDefault<string>("FK_NAME"),
                             FKTABLE_NAME = ddr.GetValueOrDefault<string>("FKTABLE_NAME"),
                             DELETE_RULE = ddr.GetValueOrDefault<short>("DELETE_RULE")
                         }))
                {
                    var foreignKeyName = fks.Key.FK_NAME;
                    var foreignKeyTableName = fks.Key.FKTABLE_NAME;
                    var onDeleteAction = ConvertToReferentialAction(fks.Key.DELETE_RULE);

                    _logger.ForeignKeyFound(foreignKeyName, foreignKeyTableName, table.Name, onDeleteAction.ToString());

                    // Exact-case match first, then case-insensitive; when the dependent table is
                    // not among the loaded tables, for instance because the filter excluded it,
                    // the key is skipped entirely.
                    var foreignKeyTable =  tables.FirstOrDefault(t => t.Name == foreignKeyTableName) 
                                            ?? tables.FirstOrDefault(t => t.Name.Equals(foreignKeyTableName, StringComparison.OrdinalIgnoreCase));

                    if (foreignKeyTable != null)
                    {
                        var foreignKey = new DatabaseForeignKey
                        {
                            Name = foreignKeyName,
                            Table = foreignKeyTable,
                            PrincipalTable = table,
                            OnDelete = onDeleteAction
                        };

                        foreach (var dataRecord in fks.Select(x => new
                                 {
                                     ColumnName = x.GetValueOrDefault<string>("FKCOLUMN_NAME"),
                                     PrincipalColumnName = x.GetValueOrDefault<string>("PKCOLUMN_NAME")
                                 }))
                        {
                            var column =
                                foreignKeyTable.Columns.FirstOrDefault(c => c.Name == dataRecord.ColumnName) 
                                ?? foreignKeyTable.Columns.FirstOrDefault(c => c.Name.Equals(dataRecord.ColumnName, StringComparison.OrdinalIgnoreCase));
                            
                            var principalColumn = 
                                table.Columns.FirstOrDefault(c => c.Name == dataRecord.PrincipalColumnName)
                                ?? table.Columns.FirstOrDefault(c => c.Name.Equals(dataRecord.PrincipalColumnName, StringComparison.OrdinalIgnoreCase));

                            foreignKey.Columns.Add(column);
                            foreignKey.PrincipalColumns.Add(principalColumn);
                        }

                        // SequenceEqual compares column objects by reference, so a key whose
                        // dependent columns are the very same objects as its principal columns is
                        // dropped, while a self-reference through different columns is kept.
                        if (!foreignKey.Columns.SequenceEqual(foreignKey.PrincipalColumns))
                        {
                            foreignKeyTable.ForeignKeys.Add(foreignKey);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the predicate that hides the history table; GetTables and GetColumns splice it
        /// after a WHERE or AND.
        /// </summary>
        internal string FilterOutHistoryTable()
        {
            return "TABLE_NAME <> '__EFHistory' ";
        }
        /// <summary>
        /// Appends nothing when the filter is null or empty. Example: ["Orders"] with
        /// isFirstCondition false appends "AND TABLE_NAME = 'Orders'"; ["A","B"] with true appends
        /// "WHERE TABLE_NAME IN ('A','B')". The Count() == 1 test matches GenerateTableFilter,
        /// which returns a single literal only in that case.
        /// </summary>
        internal void ApplyFilter(IEnumerable<string> filter, StringBuilder commandText, bool isFirstCondition = false)
        {
            var tableList = GenerateTableFilter(filter);

            if (tableList != null)
            {
                commandText.AppendLine($"{(isFirstCondition ? "WHERE" : "AND")} TABLE_NAME {(filter.Count() == 1 ? $"= {tableList}" : $"IN ({tableList})")} ");
            }
        }
        /// <summary>
        /// Returns null for a null or empty list, otherwise each name escaped, wrapped in single
        /// quotes and joined with commas without spaces. Example: ["it's","B"] becomes 'it''s','B'.
        /// </summary>
        internal string GenerateTableFilter(IEnumerable<string> tables)
        {
            if (tables == null) 
            {
                return null;
            }
            if (tables.Count() == 0)
            {
                return null;
            }
            else if (tables.Count() == 1)
            {
                return $"'{EscapeLiteral(tables.FirstOrDefault())}'";
            }
            else
            {
                var quotedTables = tables.Select(x => $"'{EscapeLiteral(x)}'").ToArray();
                return new StringBuilder().AppendJoin(",", quotedTables).ToString();
            }
        }
        /// <summary>
        /// Doubles each single quote so the value can sit inside a SQL string literal; null stays
        /// null.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value?.Replace("'", "''");
        }
        /// <summary>
        /// Turns catalog default text into DefaultValueSql. Null, empty and the literal NULL become
        /// null. Text wrapped in '…' or N'…' loses its prefix and quotes and is trimmed, giving
        /// null if nothing remains; outer parentheses are then peeled repeatedly. Examples:
        /// "N'abc'" gives "abc", "((0))" gives "0", and "'(5)'" gives "5" because the parenthesis
        /// loop also runs on the unquoted text.
        /// </summary>
        internal string FilterClrDefaults(string dataTypeName, string defaultValue)
        {
            if (string.IsNullOrEmpty(defaultValue) || defaultValue == "NULL")
            {
                defaultValue = null;
            }
            else
            {
                if ((defaultValue.StartsWith('\'') || defaultValue.StartsWith("N'", StringComparison.OrdinalIgnoreCase)) && defaultValue.EndsWith('\''))
                {
                    // For "'x'" the first quote is at 0 and Substring(1, length - 2) keeps the
                    // inside; for "N'x'" it is at 1 and Substring(2, length - 3) drops the prefix
                    // as well.
                    var quoteIndex = defaultValue.IndexOf('\'');
                    defaultValue = defaultValue.Substring(quoteIndex + 1, defaultValue.Length - (quoteIndex + 2));
                    defaultValue = defaultValue?.Trim();
                    if (string.IsNullOrEmpty(defaultValue))
                    {
                        return null;
                    }
                }

                // Each pass removes one outer pair and trims, until the text no longer both starts
                // with '(' and ends with ')'.
                while (defaultValue.StartsWith('(') && defaultValue.EndsWith(')'))
                {
                    defaultValue = defaultValue.Substring(1, defaultValue.Length - 2).Trim();
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Expects a lowercase type name. Checks run in order: numeric types, then date/time types,
        /// then length types; a name in none of the sets, such as "integer", comes back unchanged.
        /// Example: "timestamp" with scale 3 gives "timestamp(3)", with scale 0 just "timestamp".
        /// </summary>
        internal string GetStoreType(string dataTypeName, int maxLength, int precision, int scale)
        {
            if (_lengthAndPrecisionRequiredTypes.Contains(dataTypeName))
            {
                return $"{dataTypeName}({precision},{scale})";
            }

            if (_dateTimePrecisionTypes.Contains(dataTypeName) && scale > 0)
            {
                return $"{dataTypeName}({scale})";
            }

            if (_maxLengthRequiredTypes.Contains(dataTypeName))
            {
                return $"{dataTypeName}({maxLength})";
            }

            return dataTypeName;
        }

        /// <summary>
        /// Maps the catalog DELETE_RULE codes 0 to 4 onto NoAction, Restrict, Cascade, SetNull and
        /// SetDefault; any other code yields null, which GetForeignKeys stores as the key's
        /// OnDelete.
        /// </summary>
        internal ReferentialAction? ConvertToReferentialAction(short onDeleteAction)
        {
            switch (onDeleteAction)
            {
                case 0: return ReferentialAction.NoAction;
                case 1: return ReferentialAction.Restrict;
                case 2: return ReferentialAction.Cascade;
                case 3: return ReferentialAction.SetNull;
                case 4: return ReferentialAction.SetDefault;
                default: return null;
            }
        }
    }
}
