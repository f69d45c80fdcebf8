// Stand-in for the Zen ADO.NET client (Pervasive.Data.SqlClient) and engine, on Microsoft.Data.Sqlite.
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Pervasive.Data.SqlClient;

/// <summary>
/// A command of Zen SQL: the text is turned into SQLite's by ZenEngine and run there. Parameters
/// are bound by the name written in the text (!!name!!).
/// </summary>
public class PsqlCommand : DbCommand
{
    private readonly SqliteCommand _inner = new();

    public override string CommandText { get; set; } = string.Empty;

    public override int CommandTimeout
    {
        get => _inner.CommandTimeout;
        set => _inner.CommandTimeout = value;
    }

    public override CommandType CommandType { get; set; } = CommandType.Text;

    public override bool DesignTimeVisible { get; set; }

    public override UpdateRowSource UpdatedRowSource { get; set; }

    protected override DbConnection DbConnection { get; set; }

    protected override DbParameterCollection DbParameterCollection => _inner.Parameters;

    protected override DbTransaction DbTransaction { get; set; }

    public override void Cancel() => _inner.Cancel();

    /// <summary>
    /// Prepare is an empty body in this stub, unlike the real client, which prepares the statement
    /// on the engine. Here every execution converts and runs the text afresh.
    /// </summary>
    public override void Prepare()
    {
    }

    protected override DbParameter CreateDbParameter() => _inner.CreateParameter();

    public override int ExecuteNonQuery()
    {
        var connection = (PsqlConnection)Connection;
        if (ZenEngine.RunDatabaseStatement(connection, CommandText) || ZenEngine.RunConstraintStatement(connection, CommandText))
        {
            return -1;
        }

        return Run(() => PrepareInner().ExecuteNonQuery());
    }

    public override object ExecuteScalar()
    {
        using var reader = ExecuteDbDataReader(CommandBehavior.Default);
        return reader.Read() ? reader.GetValue(0) : null;
    }

    protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        => new PsqlDataReader(Run(() => PrepareInner().ExecuteReader(behavior)));

    internal static T Run<T>(Func<T> action)
    {
        try
        {
            return action();
        }
        catch (SqliteException e)
        {
            throw new PsqlException(e.SqliteErrorCode, e.Message, e);
        }
    }

    private SqliteCommand PrepareInner()
    {
        var connection = (PsqlConnection)Connection;
        if (connection?.Sqlite == null)
        {
            throw new InvalidOperationException("The connection is not open.");
        }

        _inner.Connection = connection.Sqlite;
        _inner.Transaction = ((PsqlTransaction)Transaction ?? connection.Transaction)?.Inner;
        _inner.CommandText = ZenEngine.ToSqlite(CommandText);
        foreach (SqliteParameter parameter in _inner.Parameters)
        {
            parameter.ParameterName = ZenEngine.ToSqliteParameterName(parameter.ParameterName);
        }

        return _inner;
    }
}
