// Stand-in for the Zen ADO.NET client (Pervasive.Data.SqlClient) and engine, on Microsoft.Data.Sqlite.
using System.Data.Common;

namespace Pervasive.Data.SqlClient;

/// <summary>
/// The connection string parts the provider reads and writes: Database Name, User ID and
/// DbFileDirectoryPath, the folder that holds the database files.
/// </summary>
public class PsqlConnectionStringBuilder : DbConnectionStringBuilder
{
    public PsqlConnectionStringBuilder()
    {
    }

    public PsqlConnectionStringBuilder(string connectionString)
        => ConnectionString = connectionString;

    public string DatabaseName
    {
        get => Get("Database Name");
        set => this["Database Name"] = value;
    }

    public string UserID
    {
        get => Get("User ID");
        set => this["User ID"] = value;
    }

    public string DbFileDirectoryPath
    {
        get => Get("DbFileDirectoryPath");
        set => this["DbFileDirectoryPath"] = value;
    }

    private string Get(string keyword)
        => TryGetValue(keyword, out var value) ? value as string : null;
}
