using Microsoft.EntityFrameworkCore.Storage;

namespace Bradenex.EntityFrameworkCore.Zen.Storage.Internal
{
    /// <summary>
    /// The Zen connection, which can also reach the DEFAULTDB master database.
    /// </summary>
    public interface IZenConnection : IRelationalConnection
    {
        /// <summary>
        /// A connection to DEFAULTDB as user Master, where databases are created and dropped.
        /// </summary>
        IZenConnection CreateMasterConnection();
    }
}
