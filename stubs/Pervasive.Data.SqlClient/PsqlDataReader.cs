// Stand-in for the Zen ADO.NET client (Pervasive.Data.SqlClient) and engine, on Microsoft.Data.Sqlite.
using System.Collections;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Pervasive.Data.SqlClient;

/// <summary>
/// Reads SQLite's rows; where Zen gives a column a narrower integer type than SQLite's 64 bits
/// (COUNT(*) and the catalog's numbers), the value comes back as that type.
/// </summary>
public class PsqlDataReader : DbDataReader
{
    private static readonly Dictionary<string, Type> _zenIntegerColumns = new(StringComparer.OrdinalIgnoreCase)
    {
        { "COUNT(*)", typeof(int) },
        { "ORDINAL_POSITION", typeof(int) },
        { "LENGTH", typeof(int) },
        { "PRECISION", typeof(int) },
        { "SCALE", typeof(short) },
        { "DELETE_RULE", typeof(short) }
    };

    private readonly SqliteDataReader _inner;

    internal PsqlDataReader(SqliteDataReader inner) => _inner = inner;

    public override object this[int ordinal] => GetValue(ordinal);

    public override object this[string name] => GetValue(GetOrdinal(name));

    public override int Depth => _inner.Depth;

    public override int FieldCount => _inner.FieldCount;

    public override bool HasRows => _inner.HasRows;

    public override bool IsClosed => _inner.IsClosed;

    public override int RecordsAffected => _inner.RecordsAffected;

    public override bool Read() => PsqlCommand.Run(_inner.Read);

    public override bool NextResult() => PsqlCommand.Run(_inner.NextResult);

    public override void Close() => _inner.Close();

    public override object GetValue(int ordinal)
    {
        var value = _inner.GetValue(ordinal);
        return value is long number && _zenIntegerColumns.TryGetValue(GetName(ordinal), out var type)
            ? Convert.ChangeType(number, type)
            : value;
    }

    public override int GetValues(object[] values)
    {
        var count = Math.Min(values.Length, FieldCount);
        for (var i = 0; i < count; i++)
        {
            values[i] = GetValue(i);
        }

        return count;
    }

    public override Type GetFieldType(int ordinal)
        => _zenIntegerColumns.TryGetValue(GetName(ordinal), out var type) ? type : _inner.GetFieldType(ordinal);

    public override T GetFieldValue<T>(int ordinal) => _inner.GetFieldValue<T>(ordinal);

    public override bool GetBoolean(int ordinal) => _inner.GetBoolean(ordinal);

    public override byte GetByte(int ordinal) => _inner.GetByte(ordinal);

    public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        => _inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);

    public override char GetChar(int ordinal) => _inner.GetChar(ordinal);

    public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        => _inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);

    public override string GetDataTypeName(int ordinal) => _inner.GetDataTypeName(ordinal);

    public override DateTime GetDateTime(int ordinal) => _inner.GetDateTime(ordinal);

    public override decimal GetDecimal(int ordinal) => _inner.GetDecimal(ordinal);

    public override double GetDouble(int ordinal) => _inner.GetDouble(ordinal);

    public override float GetFloat(int ordinal) => _inner.GetFloat(ordinal);

    public override Guid GetGuid(int ordinal) => _inner.GetGuid(ordinal);

    public override short GetInt16(int ordinal) => _inner.GetInt16(ordinal);

    public override int GetInt32(int ordinal) => _inner.GetInt32(ordinal);

    public override long GetInt64(int ordinal) => _inner.GetInt64(ordinal);

    public override string GetName(int ordinal) => _inner.GetName(ordinal);

    public override int GetOrdinal(string name) => _inner.GetOrdinal(name);

    public override string GetString(int ordinal) => _inner.GetString(ordinal);

    public override bool IsDBNull(int ordinal) => _inner.IsDBNull(ordinal);

    public override IEnumerator GetEnumerator() => new DbEnumerator(this);

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _inner.Dispose();
        }

        base.Dispose(disposing);
    }
}
