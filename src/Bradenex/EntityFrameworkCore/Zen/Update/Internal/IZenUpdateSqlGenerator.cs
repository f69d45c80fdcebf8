using Microsoft.EntityFrameworkCore.Update;

namespace Bradenex.EntityFrameworkCore.Zen.Update.Internal
{
    /// <summary>
    /// The Zen SQL generator of inserts, updates and deletes.
    /// </summary>
    public interface IZenUpdateSqlGenerator : IUpdateSqlGenerator
    {
    }
}
