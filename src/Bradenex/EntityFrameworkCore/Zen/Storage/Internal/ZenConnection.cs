/*
 * Supplies the EF Core relational connection for the PSQL client. It builds each PsqlConnection
 * from the configured connection string in Oracle parameter mode. It can also derive a second
 * connection from its own connection string that targets a fixed database name and user, which
 * ZenDatabaseCreator uses to create and drop databases.
 */
using System.Data.Common;
using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using Pervasive.Data.SqlClient;

namespace Bradenex.EntityFrameworkCore.Zen.Storage.Internal
{
    /// <summary>
    ///     A base class for relational database connections.
    /// </summary>
    public class ZenConnection  : RelationalConnection, IZenConnection
    {
        /// <summary>
        /// Command timeout in seconds for the derived connection, used only when this connection
        /// has no CommandTimeout of its own.
        /// </summary>
        private const int DefaultMasterConnectionCommandTimeout = 60;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ZenConnection" /> class.
        /// </summary>
        /// <param name="dependencies"> The core dependencies. </param>
        public ZenConnection([NotNull] RelationalConnectionDependencies dependencies)
            : base(dependencies)
        {
        }

        public virtual IZenConnection CreateMasterConnection()
        {
            // Only DatabaseName and UserID are overwritten; every other key, such as the server
            // and file directory, is kept from this connection's string.
            var connectionStringBuilder = new PsqlConnectionStringBuilder(ConnectionString)
            {
                DatabaseName = "DEFAULTDB",
                UserID = "Master"
            };

            // Giving the new options the same timeout as this connection keeps long create or drop
            // commands from timing out sooner than ordinary commands.
            var contextOptions = new DbContextOptionsBuilder()
                .UseZen(connectionStringBuilder.ConnectionString, b => b.CommandTimeout(this.CommandTimeout ?? DefaultMasterConnectionCommandTimeout))
                .Options;

            // The record copy keeps every dependency except ContextOptions, so the new connection
            // reads its connection string and timeout from the freshly built options rather than
            // this one's.
            return new ZenConnection(Dependencies with { ContextOptions = contextOptions });
        }

        protected override DbConnection CreateDbConnection()
            => new PsqlConnection(ConnectionString)
            {
                ParameterMode = DDInt.Common.CommonParameterMode.Oracle
            };

        /// <summary>
        /// Returning true lets the connection enlist in an ambient System.Transactions transaction
        /// instead of EF warning that it is ignored.
        /// </summary>
        protected override bool SupportsAmbientTransactions
            => true;
    }
}
