// Stand-in for the Zen ADO.NET client (Pervasive.Data.SqlClient) and engine, on Microsoft.Data.Sqlite.
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Pervasive.Data.SqlClient;

/// <summary>
/// The engine side of the stand-in: the Zen statements and functions that the provider writes,
/// carried out on SQLite. It runs the provider's own SQL; it is no general Zen emulator.
/// </summary>
internal static class ZenEngine
{
    private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

    // A SQL string literal or NULL, as a catalog function's argument.
    private const string Argument = @"\s*('(?:[^']|'')*'|NULL)\s*";

    private const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss.FFFFFFF";

    // A token of SQL: a blob, string or number literal, a quoted name, a parameter, a word, a
    // comment or one other character.
    private static readonly Regex SqlToken = new(
        @"[xX]'[0-9A-Fa-f]*'|'(?:[^']|'')*'|""(?:[^""]|"""")*""|(?:\d+\.?\d*|\.\d+)(?:[eE][-+]?\d+)?|@?\w+|/\*.*?\*/|\S",
        RegexOptions.Singleline | RegexOptions.CultureInvariant);

    /// <summary>
    /// CREATE DATABASE and DROP DATABASE, which make and remove the database's file. Returns false
    /// for any other statement.
    /// </summary>
    public static bool RunDatabaseStatement(PsqlConnection connection, string sql)
    {
        var create = Regex.Match(sql, @"^\s*CREATE\s+DATABASE\s+""([^""]+)""(?:\s+DICTIONARY_PATH\s+'((?:[^']|'')*)')?\s*;?\s*$", Options);
        if (create.Success)
        {
            var directory = create.Groups[2].Success ? create.Groups[2].Value.Replace("''", "'") : connection.Directory;
            var path = PsqlConnection.FilePath(directory, create.Groups[1].Value);
            if (File.Exists(path))
            {
                throw new PsqlException(-3399, $"The database '{create.Groups[1].Value}' already exists.");
            }

            Directory.CreateDirectory(directory);
            using var file = new SqliteConnection($"Data Source={path};Pooling=False");
            file.Open();
            return true;
        }

        var drop = Regex.Match(sql, @"^\s*DROP\s+DATABASE\s+""([^""]+)""\s+DELETE\s+FILES\s*;?\s*$", Options);
        if (drop.Success)
        {
            var path = PsqlConnection.FilePath(connection.Directory, drop.Groups[1].Value);
            if (!File.Exists(path))
            {
                throw new PsqlException(-3398, $"The database '{drop.Groups[1].Value}' does not exist.");
            }

            SqliteConnection.ClearAllPools();
            File.Delete(path);
            return true;
        }

        return false;
    }

    /// <summary>
    /// ALTER TABLE "t" ADD CONSTRAINT "name" FOREIGN KEY ... and ALTER TABLE "t" DROP CONSTRAINT
    /// "name", which SQLite's ALTER TABLE lacks: the table's CREATE TABLE text in sqlite_schema takes
    /// or loses the constraint (SQLite's writable_schema way for constraint changes), its rows and
    /// indexes untouched. Returns false for any other statement.
    /// </summary>
    public static bool RunConstraintStatement(PsqlConnection connection, string sql)
    {
        var alter = Regex.Match(
            sql,
            @"^\s*ALTER\s+TABLE\s+""([^""]+)""\s+(?:ADD\s+(CONSTRAINT\s+""[^""]+""\s+FOREIGN\s+KEY\b[^;]*?)|DROP\s+CONSTRAINT\s+""([^""]+)"")\s*;?\s*$",
            Options);
        if (!alter.Success)
        {
            return false;
        }

        using var command = connection.Sqlite.CreateCommand();
        command.Transaction = connection.Transaction?.Inner;
        command.CommandText = "SELECT sql FROM sqlite_schema WHERE type = 'table' AND name = @table";
        command.Parameters.AddWithValue("@table", alter.Groups[1].Value);
        var createTable = (string)command.ExecuteScalar()
            ?? throw new PsqlException(1, $"The table '{alter.Groups[1].Value}' does not exist.");
        var changed = alter.Groups[2].Success
            ? Regex.Replace(createTable, @"\s*\)\s*$", $",\n    {alter.Groups[2].Value}\n)")
            : Regex.Replace(
                createTable,
                @",\s*CONSTRAINT\s+""" + Regex.Escape(alter.Groups[3].Value) + @"""\s+FOREIGN\s+KEY\s*\([^)]*\)\s*REFERENCES\s+""[^""]+""\s*\([^)]*\)[^,)]*",
                "");
        if (changed == createTable)
        {
            throw new PsqlException(1, $"The constraint '{alter.Groups[3].Value}' does not exist.");
        }

        command.CommandText = "PRAGMA schema_version";
        var version = (long)command.ExecuteScalar();
        command.CommandText = $"""
            PRAGMA writable_schema = ON;
            UPDATE sqlite_schema SET sql = @sql WHERE type = 'table' AND name = @table;
            PRAGMA schema_version = {version + 1};
            PRAGMA writable_schema = OFF;
            """;
        command.Parameters.AddWithValue("@sql", changed);
        PsqlCommand.Run(command.ExecuteNonQuery);
        return true;
    }

    /// <summary>
    /// Zen SQL to SQLite SQL.
    /// </summary>
    public static string ToSqlite(string sql)
    {
        sql = Regex.Replace(sql, "@@IDENTITY", "zen_last_identity()", Options);
        sql = Regex.Replace(sql, "@@ROWCOUNT", "changes()", Options);
        sql = Regex.Replace(sql, @"!!(\w+)!!", "@$1");
        sql = ToZenAdd(sql);

        // Keywords that Zen takes as function arguments become strings for the functions below.
        sql = Regex.Replace(sql, @"\b(DATEADD|DATEDIFF)\s*\(\s*(\w+)\s*,", "$1('$2',", Options);
        sql = Regex.Replace(sql, @"(?<=,\s*)SQL_\w+(?=\s*\))", "'$0'", Options);

        sql = Regex.Replace(
            sql,
            @"DBO\.FSQLTABLES\(" + Argument + "," + Argument + "," + Argument + @"\)",
            m => $"""
                (SELECT name AS TABLE_NAME, CASE type WHEN 'view' THEN 'VIEW' ELSE 'TABLE' END AS TABLE_TYPE
                 FROM sqlite_master
                 WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite%'
                   AND ({m.Groups[2].Value} IS NULL OR name = {m.Groups[2].Value})
                   AND ({m.Groups[3].Value} IS NULL OR upper(type) = {m.Groups[3].Value}))
                """,
            Options);

        // The scaffolder's catalog, computed from SQLite's own.
        sql = Regex.Replace(
            sql,
            @"DBO\.FSQLCOLUMNS\(" + Argument + "," + Argument + "," + Argument + @"\)",
            m => $"""
                (SELECT m.name AS TABLE_NAME, p.name AS COLUMN_NAME, p.cid + 1 AS ORDINAL_POSITION,
                   zen_type_part(p.type, 0) AS TYPE_NAME, zen_type_part(p.type, 1) AS LENGTH,
                   zen_type_part(p.type, 1) AS PRECISION, zen_type_part(p.type, 2) AS SCALE,
                   CASE WHEN p."notnull" THEN 'NO' ELSE 'YES' END AS IS_NULLABLE,
                   CASE WHEN p.dflt_value LIKE '%zen_identity(%' THEN NULL ELSE p.dflt_value END AS COLUMN_DEF, NULL AS REMARKS
                 FROM sqlite_master m, pragma_table_info(m.name) p
                 WHERE m.type IN ('table', 'view') AND m.name NOT LIKE 'sqlite%'
                   AND ({m.Groups[2].Value} IS NULL OR m.name = {m.Groups[2].Value})
                   AND ({m.Groups[3].Value} IS NULL OR p.name = {m.Groups[3].Value})
                 ORDER BY m.name, p.cid)
                """,
            Options);
        sql = Regex.Replace(
            sql,
            @"DBO\.FSQLPRIMARYKEYS\(" + Argument + "," + Argument + @"\)",
            m => $"""
                (SELECT zen_constraint_name(m.sql, 'PRIMARY', NULL, NULL) AS PK_NAME, p.name AS COLUMN_NAME
                 FROM sqlite_master m, pragma_table_info(m.name) p
                 WHERE m.type = 'table' AND m.name = {m.Groups[2].Value} AND p.pk > 0
                 ORDER BY p.pk)
                """,
            Options);
        sql = Regex.Replace(
            sql,
            @"DBO\.FSQLFOREIGNKEYS\(" + Argument + "," + Argument + "," + Argument + @"\)",
            m => $"""
                (SELECT zen_constraint_name(m.sql, 'FOREIGN', f."from", f."table") AS FK_NAME, m.name AS FKTABLE_NAME,
                   CASE f.on_delete WHEN 'RESTRICT' THEN 1 WHEN 'CASCADE' THEN 2 WHEN 'SET NULL' THEN 3 WHEN 'SET DEFAULT' THEN 4 ELSE 0 END AS DELETE_RULE,
                   f."from" AS FKCOLUMN_NAME, f."to" AS PKCOLUMN_NAME
                 FROM sqlite_master m, pragma_foreign_key_list(m.name) f
                 WHERE m.type = 'table' AND f."table" = {m.Groups[2].Value}
                   AND ({m.Groups[3].Value} IS NULL OR m.name = {m.Groups[3].Value})
                 ORDER BY m.name, f.id, f.seq)
                """,
            Options);
        sql = Regex.Replace(
            sql,
            @"CALL\s+PSP_INDEXES\(" + Argument + "," + Argument + @"\)",
            m => $"""
                SELECT m.tbl_name AS TABLE_NAME, m.name AS INDEX_NAME, i.name AS COLUMN_NAME,
                  CASE WHEN m.sql LIKE '%NOT MODIFIABLE%' THEN 'NO' ELSE 'YES' END AS UPDATABLE,
                  CASE WHEN l."unique" THEN 'NO' ELSE 'YES' END AS DUPLICATES_ALLOWED
                FROM sqlite_master m JOIN pragma_index_list(m.tbl_name) l ON l.name = m.name, pragma_index_info(m.name) i
                WHERE m.type = 'index' AND m.sql IS NOT NULL AND ({m.Groups[2].Value} IS NULL OR m.tbl_name = {m.Groups[2].Value})
                ORDER BY m.tbl_name, m.name, i.seqno
                """,
            Options);

        // An identity column numbers itself when an insert leaves it out.
        sql = Regex.Replace(
            sql,
            @"CREATE\s+TABLE\s+""(?<table>[^""]+)""\s*\((?<body>(?:[^;'""]|'[^']*'|""[^""]*"")*)",
            m => m.Value.Replace(m.Groups["body"].Value, Regex.Replace(
                m.Groups["body"].Value,
                @"""(?<column>[^""]+)""\s+(?<type>SMALLIDENTITY|BIGIDENTITY|IDENTITY)\b",
                c => $"{c.Value} DEFAULT (zen_identity('{Escape(m.Groups["table"].Value)}', '{Escape(c.Groups["column"].Value)}'))",
                Options)),
            Options);

        // PARTIAL and NOT MODIFIABLE are kept in the index's text, where the catalog reads them.
        sql = Regex.Replace(
            sql,
            @"CREATE\s+(UNIQUE\s+)?(PARTIAL\s+)?(NOT\s+MODIFIABLE\s+)?INDEX\s+(""[^""]+"")",
            m => $"CREATE {m.Groups[1].Value}INDEX {m.Groups[4].Value} /* {m.Groups[2].Value}{m.Groups[3].Value}*/",
            Options);
        sql = Regex.Replace(sql, @"DROP\s+INDEX\s+""[^""]+""\s*\.\s*(""[^""]+"")", "DROP INDEX $1", Options);

        return sql;
    }

    /// <summary>
    /// Zen's + joins two texts and adds numbers, SQLite's only adds: each binary + becomes
    /// zen_add(left, right), its operands found by SQL's precedence (* / % before + -).
    /// </summary>
    private static string ToZenAdd(string sql)
    {
        while (sql.Contains('+'))
        {
            var tokens = SqlToken.Matches(sql).Where(t => !t.Value.StartsWith("/*")).ToList();
            var plus = tokens.FindIndex(1, t => t.Value == "+");
            while (plus > 0 && (plus == tokens.Count - 1 || !EndsTerm(tokens[plus - 1].Value)))
            {
                plus = tokens.FindIndex(plus + 1, t => t.Value == "+");
            }

            if (plus < 0)
            {
                break;
            }

            // The left operand runs back over terms joined by + - * / %, the right one over a
            // term's signs and terms joined by * / %.
            var left = plus;
            do
            {
                left = TermStart(tokens, left - 1);
                while (left > 0 && tokens[left - 1].Value is "+" or "-" or "*" or "/" or "%")
                {
                    left--;
                }
            }
            while (left > 0 && tokens[left].Value is "+" or "-" or "*" or "/" or "%" && EndsTerm(tokens[left - 1].Value));

            var right = plus;
            do
            {
                right++;
                while (right < tokens.Count - 1 && tokens[right].Value is "+" or "-")
                {
                    right++;
                }

                right = TermEnd(tokens, right);
            }
            while (++right < tokens.Count - 1 && tokens[right].Value is "*" or "/" or "%");

            int start = tokens[left].Index, end = tokens[right - 1].Index + tokens[right - 1].Length;
            sql = $"{sql[..start]}zen_add({sql[start..tokens[plus].Index]}, {sql[(tokens[plus].Index + 1)..end]}){sql[end..]}";
        }

        return sql;
    }

    // A literal, a name, a parameter, a closing parenthesis or the END of a CASE.
    private static bool EndsTerm(string token)
        => token[0] is '\'' or '"' or '@' or ')' || char.IsDigit(token[0]) || token.Length > 1 && (token[0] == '.' || token[1] == '\'')
            || token.ToUpperInvariant() is "NULL" or "TRUE" or "FALSE" or "END";

    /// <summary>The first token of the term that ends at the token given.</summary>
    private static int TermStart(List<Match> tokens, int end)
    {
        var start = tokens[end].Value is ")" || tokens[end].Value.Equals("END", StringComparison.OrdinalIgnoreCase)
            ? Matching(tokens, end, -1)
            : end;
        if (start > 0 && IsFunctionName(tokens, start - 1))
        {
            start--;
        }

        while (start > 1 && tokens[start - 1].Value == ".")
        {
            start -= 2;
        }

        return start;
    }

    /// <summary>The last token of the term that starts at the token given.</summary>
    private static int TermEnd(List<Match> tokens, int start)
    {
        var end = IsFunctionName(tokens, start) ? start + 1 : start;
        if (tokens[end].Value is "(" || tokens[end].Value.Equals("CASE", StringComparison.OrdinalIgnoreCase))
        {
            end = Matching(tokens, end, 1);
        }

        while (end < tokens.Count - 2 && tokens[end + 1].Value == ".")
        {
            end += 2;
        }

        return end;
    }

    // A word written right before a parenthesis names a function; a keyword is followed by a space.
    private static bool IsFunctionName(List<Match> tokens, int at)
        => at < tokens.Count - 1 && (char.IsLetter(tokens[at].Value[0]) || tokens[at].Value[0] == '_')
            && tokens[at + 1].Value == "(" && tokens[at + 1].Index == tokens[at].Index + tokens[at].Length;

    /// <summary>The parenthesis or CASE ... END that closes (step 1) or opens (step -1) the one at the token given.</summary>
    private static int Matching(List<Match> tokens, int at, int step)
    {
        for (var depth = 0; at >= 0 && at < tokens.Count; at += step)
        {
            var value = tokens[at].Value.ToUpperInvariant();
            depth += (value is "(" or "CASE" ? 1 : value is ")" or "END" ? -1 : 0) * step;
            if (depth == 0)
            {
                return at;
            }
        }

        return Math.Clamp(at, 0, tokens.Count - 1);
    }

    public static string ToSqliteParameterName(string name)
        => name.Length > 4 && name.StartsWith("!!") && name.EndsWith("!!") ? "@" + name[2..^2] : name;

    /// <summary>
    /// The Zen functions that the provider writes and SQLite lacks, on every opened connection.
    /// </summary>
    public static void RegisterFunctions(PsqlConnection connection)
    {
        var sqlite = connection.Sqlite;

        sqlite.CreateFunction("zen_identity", (string table, string column) =>
        {
            using var command = sqlite.CreateCommand();
            command.Transaction = connection.Transaction?.Inner;
            command.CommandText = $"""SELECT IFNULL(MAX("{column}"), 0) + 1 FROM "{table}" """;
            return connection.LastIdentity = (long)command.ExecuteScalar();
        });
        sqlite.CreateFunction("zen_last_identity", () => connection.LastIdentity);

        sqlite.CreateFunction("zen_add", (object left, object right) =>
            IsNull(left) || IsNull(right) ? (object)null
            : left is string text && right is string other ? text + other
            : ToNumber(left) is long a && ToNumber(right) is long b ? (object)(a + b)
            : ToDouble(ToNumber(left)) + ToDouble(ToNumber(right)));
        sqlite.CreateFunction("zen_type_part", (string type, long part) => TypePart(type, (int)part));
        sqlite.CreateFunction("zen_constraint_name", (string createTable, string kind, string column, string table) =>
            ConstraintName(createTable, kind, column, table));

        sqlite.CreateFunction("POSITION", (string find, string text) =>
            find == null || text == null ? (long?)null : text.IndexOf(find, StringComparison.Ordinal) + 1);
        sqlite.CreateFunction("ISDATE", (string text) =>
            text != null && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out _) ? 1L : 0L);
        sqlite.CreateFunction("NEWID", () => Guid.NewGuid().ToByteArray());
        sqlite.CreateFunction("CONVERT", (object value, string type) => IsNull(value) ? null : ConvertTo(value, type));

        sqlite.CreateFunction("NOW", () => DateTime.Now.ToString(DateTimeFormat, CultureInfo.InvariantCulture));
        sqlite.CreateFunction("YEAR", (object date) => IsNull(date) ? (long?)null : ParseDate(date).Year);
        sqlite.CreateFunction("MONTH", (object date) => IsNull(date) ? (long?)null : ParseDate(date).Month);
        sqlite.CreateFunction("DAYOFMONTH", (object date) => IsNull(date) ? (long?)null : ParseDate(date).Day);
        sqlite.CreateFunction("DATEADD", (string part, object number, object date) =>
            IsNull(number) || IsNull(date)
                ? null
                : DateAdd(part, Convert.ToInt32(number, CultureInfo.InvariantCulture), ParseDate(date)).ToString(DateTimeFormat, CultureInfo.InvariantCulture));
        sqlite.CreateFunction("DATEDIFF", (string part, object start, object end) =>
            IsNull(start) || IsNull(end) ? (long?)null : DateDiff(part, ParseDate(start), ParseDate(end)));

        sqlite.CreateFunction("LEFT", (string text, object length) =>
            text == null || IsNull(length) ? null : text[..Math.Min(text.Length, Convert.ToInt32(length, CultureInfo.InvariantCulture))]);
        sqlite.CreateFunction("RIGHT", (string text, object length) =>
            text == null || IsNull(length) ? null : text[Math.Max(0, text.Length - Convert.ToInt32(length, CultureInfo.InvariantCulture))..]);

        sqlite.CreateFunction("CEILING", (object value) => IsNull(value) ? (double?)null : Math.Ceiling(ToDouble(value)));
        sqlite.CreateFunction("FLOOR", (object value) => IsNull(value) ? (double?)null : Math.Floor(ToDouble(value)));
        sqlite.CreateFunction("POWER", (object x, object y) => IsNull(x) || IsNull(y) ? (double?)null : Math.Pow(ToDouble(x), ToDouble(y)));
        sqlite.CreateFunction("SQRT", (object value) => IsNull(value) ? (double?)null : Math.Sqrt(ToDouble(value)));
    }

    private static object ConvertTo(object value, string type)
    {
        switch (type.ToUpperInvariant())
        {
            case "SQL_CHAR":
            case "SQL_VARCHAR":
            case "SQL_WCHAR":
            case "SQL_WVARCHAR":
                return value switch
                {
                    byte[] { Length: 16 } bytes => new Guid(bytes).ToString(),
                    byte[] bytes => Convert.ToHexString(bytes),
                    _ => Convert.ToString(value, CultureInfo.InvariantCulture)
                };
            case "SQL_SMALLINT":
            case "SQL_INTEGER":
                return (long)Convert.ToInt32(value, CultureInfo.InvariantCulture);
            case "SQL_BIGINT":
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            case "SQL_REAL":
            case "SQL_FLOAT":
            case "SQL_DOUBLE":
                return ToDouble(value);
            case "SQL_DECIMAL":
            case "SQL_NUMERIC":
                return Convert.ToDecimal(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
            // Any other type throws here, among them SQL_DATE and SQL_TIMESTAMP, which Zen's
            // CONVERT accepts.
            default:
                throw new ArgumentException($"CONVERT to '{type}' is not known.");
        }
    }

    /// <summary>
    /// A declared type's name (0), first number (1: length or precision) or second number (2: scale).
    /// </summary>
    private static object TypePart(string type, int part)
    {
        var match = Regex.Match(type ?? "", @"^\s*([^(]*?)\s*(?:\(\s*(\d+)\s*(?:,\s*(\d+)\s*)?\))?\s*$");
        var group = match.Groups[part + 1];
        return part == 0 ? group.Value : group.Success ? long.Parse(group.Value, CultureInfo.InvariantCulture) : null;
    }

    /// <summary>
    /// The name of the table's primary key, or of its foreign key on the column to the table, from
    /// the CREATE TABLE text.
    /// </summary>
    private static string ConstraintName(string createTable, string kind, string column, string table)
    {
        foreach (Match match in Regex.Matches(
                     createTable ?? "",
                     @"CONSTRAINT\s+""(?<name>[^""]+)""\s+(?<kind>PRIMARY|FOREIGN)\s+KEY\s*\((?<columns>[^)]*)\)(?:\s*REFERENCES\s+""(?<table>[^""]+)"")?",
                     Options))
        {
            if (match.Groups["kind"].Value.Equals(kind, StringComparison.OrdinalIgnoreCase)
                && (column == null || match.Groups["columns"].Value.Contains($"\"{column}\"") && match.Groups["table"].Value == table))
            {
                return match.Groups["name"].Value;
            }
        }

        return null;
    }

    /// <summary>
    /// Only year through second are known here; Zen's DATEADD also takes parts such as quarter,
    /// week and millisecond, which throw in this stub.
    /// </summary>
    private static DateTime DateAdd(string part, int number, DateTime date)
        => part.ToLowerInvariant() switch
        {
            "year" => date.AddYears(number),
            "month" => date.AddMonths(number),
            "day" => date.AddDays(number),
            "hour" => date.AddHours(number),
            "minute" => date.AddMinutes(number),
            "second" => date.AddSeconds(number),
            _ => throw new ArgumentException($"DATEADD of '{part}' is not known.")
        };

    /// <summary>
    /// Only year, month and day are counted here; Zen's DATEDIFF also takes hour, minute and
    /// second, which throw in this stub.
    /// </summary>
    private static long DateDiff(string part, DateTime start, DateTime end)
        => part.ToLowerInvariant() switch
        {
            "year" => end.Year - start.Year,
            "month" => (end.Year - start.Year) * 12 + end.Month - start.Month,
            "day" => (long)(end.Date - start.Date).TotalDays,
            _ => throw new ArgumentException($"DATEDIFF of '{part}' is not known.")
        };

    private static DateTime ParseDate(object value)
        => DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);

    private static double ToDouble(object value)
        => Convert.ToDouble(value, CultureInfo.InvariantCulture);

    // A text as SQLite reads it in arithmetic: an integer, a real or else 0.
    private static object ToNumber(object value)
        => value is not string text ? value
            : long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var integer) ? integer
            : double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var real) ? real
            : 0L;

    private static bool IsNull(object value)
        => value is null or DBNull;

    private static string Escape(string value)
        => value.Replace("'", "''");
}
