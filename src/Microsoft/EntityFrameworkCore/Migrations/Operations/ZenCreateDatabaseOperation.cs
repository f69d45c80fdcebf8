namespace Microsoft.EntityFrameworkCore.Migrations.Operations;

/// <summary>
///     Creates a Zen database: CREATE DATABASE with its dictionary path.
/// </summary>
public class ZenCreateDatabaseOperation : DatabaseOperation
{
    /// <summary>
    ///     The name of the database.
    /// </summary>
    public virtual string Name { get; set; } = null!;

    /// <summary>
    ///     The folder of the database's files, or <see langword="null" /> for the engine's own.
    /// </summary>
    public virtual string? DirectoryPath { get; set; }
}
