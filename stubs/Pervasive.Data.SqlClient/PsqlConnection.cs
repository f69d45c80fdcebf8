// Stand-in for the Zen ADO.NET client (Pervasive.Data.SqlClient) and engine, on Microsoft.Data.Sqlite.
using System.Data;
using System.Data.Common;
using DDInt.Common;
using Microsoft.Data.Sqlite;

namespace Pervasive.Data.SqlClient;

/// <summary>
/// A connection to a Zen database, held as one SQLite file named after the database in the
/// DbFileDirectoryPath folder. DEFAULTDB, the master database, always opens (in memory).
/// </summary>
public class PsqlConnection : DbConnection
{
    public const string MasterDatabase = "DEFAULTDB";

    public PsqlConnection()
    {
    }

    public PsqlConnection(string connectionString)
        => ConnectionString = connectionString;

    public CommonParameterMode ParameterMode { get; set; }

    public override string ConnectionString { get; set; } = string.Empty;

    public override string Database => new PsqlConnectionStringBuilder(ConnectionString).DatabaseName;

    public override string DataSource => IsMaster ? MasterDatabase : FilePath(Directory, Database);

    /// <summary>
    /// This stub returns a fixed string here, unlike the real client, which reports the connected
    /// engine's version.
    /// </summary>
    public override string ServerVersion => "Zen stand-in";

    public override ConnectionState State => Sqlite?.State ?? ConnectionState.Closed;

    internal SqliteConnection Sqlite { get; private set; }

    internal PsqlTransaction Transaction { get; set; }

    /// <summary>The last number an identity column gave on this connection (@@IDENTITY).</summary>
    internal long LastIdentity { get; set; }

    /// <summary>The folder of the database files.</summary>
    internal string Directory
        => new PsqlConnectionStringBuilder(ConnectionString).DbFileDirectoryPath ?? System.IO.Directory.GetCurrentDirectory();

    private bool IsMaster => string.Equals(Database, MasterDatabase, StringComparison.OrdinalIgnoreCase);

    internal static string FilePath(string directory, string database)
        => Path.Combine(directory, database + ".db");

    public override void Open()
    {
        if (State == ConnectionState.Open)
        {
            return;
        }

        string sqliteConnectionString;
        if (IsMaster)
        {
            sqliteConnectionString = "Data Source=:memory:";
        }
        else
        {
            var path = FilePath(Directory, Database);
            if (!File.Exists(path))
            {
                throw new PsqlException(-3398, $"The database '{Database}' does not exist.");
            }

            sqliteConnectionString = new SqliteConnectionStringBuilder
            {
                DataSource = path,
                Mode = SqliteOpenMode.ReadWrite,
                ForeignKeys = true
            }.ToString();
        }

        Sqlite = new SqliteConnection(sqliteConnectionString);
        try
        {
            Sqlite.Open();
        }
        catch (SqliteException e)
        {
            Sqlite.Dispose();
            Sqlite = null;
            throw new PsqlException(e.SqliteErrorCode, e.Message, e);
        }

        ZenEngine.RegisterFunctions(this);
    }

    public override void Close()
    {
        Transaction = null;
        Sqlite?.Dispose();
        Sqlite = null;
    }

    public override void ChangeDatabase(string databaseName)
        => throw new NotSupportedException();

    protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        => Transaction = new PsqlTransaction(this, Sqlite.BeginTransaction(isolationLevel));

    protected override DbCommand CreateDbCommand()
        => new PsqlCommand { Connection = this };

    public static void ClearPool(PsqlConnection connection)
    {
        if (!connection.IsMaster)
        {
            SqliteConnection.ClearPool(new SqliteConnection("Data Source=" + FilePath(connection.Directory, connection.Database)));
        }
    }

    public static void ClearAllPools()
        => SqliteConnection.ClearAllPools();

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            Close();
        }

        base.Dispose(disposing);
    }
}

/// <summary>
/// A transaction on a PsqlConnection, carried out by SQLite.
/// </summary>
public class PsqlTransaction : DbTransaction
{
    private readonly PsqlConnection _connection;

    internal PsqlTransaction(PsqlConnection connection, SqliteTransaction inner)
    {
        _connection = connection;
        Inner = inner;
    }

    internal SqliteTransaction Inner { get; }

    protected override DbConnection DbConnection => _connection;

    public override IsolationLevel IsolationLevel => Inner.IsolationLevel;

    public override void Commit()
    {
        PsqlCommand.Run(() =>
        {
            Inner.Commit();
            return true;
        });
        End();
    }

    public override void Rollback()
    {
        Inner.Rollback();
        End();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            Inner.Dispose();
            End();
        }

        base.Dispose(disposing);
    }

    private void End()
    {
        if (_connection.Transaction == this)
        {
            _connection.Transaction = null;
        }
    }
}
