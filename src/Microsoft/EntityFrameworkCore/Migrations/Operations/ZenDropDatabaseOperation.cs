namespace Microsoft.EntityFrameworkCore.Migrations.Operations;

/// <summary>
///     Drops a Zen database and deletes its files.
/// </summary>
public class ZenDropDatabaseOperation : DatabaseOperation
{
    /// <summary>
    ///     The name of the database.
    /// </summary>
    public virtual string Name { get; set; } = null!;
}
