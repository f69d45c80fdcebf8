// Stand-in for the Zen ADO.NET client (Pervasive.Data.SqlClient) and engine, on Microsoft.Data.Sqlite.
using System.Collections;
using System.Data.Common;

namespace Pervasive.Data.SqlClient;

/// <summary>
/// An error of the engine: the stand-in's own numbers (-3398, the database doesn't exist) or
/// SQLite's result codes.
/// </summary>
public class PsqlException : DbException
{
    public PsqlException(int number, string message, Exception innerException = null)
        : base(message, innerException)
        => Errors = new PsqlErrorCollection(new PsqlError(number, message));

    public PsqlErrorCollection Errors { get; }
}

public class PsqlError
{
    public PsqlError(int number, string message)
    {
        Number = number;
        Message = message;
    }

    public int Number { get; }

    public string Message { get; }
}

public class PsqlErrorCollection : IEnumerable
{
    private readonly List<PsqlError> _errors;

    public PsqlErrorCollection(params PsqlError[] errors)
        => _errors = errors.ToList();

    public PsqlError this[int index] => _errors[index];

    public IEnumerator GetEnumerator() => _errors.GetEnumerator();
}
