using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore.Storage;

namespace Bradenex.EntityFrameworkCore.Zen.Storage.Internal
{
    /// <summary>
    /// Simple extension of the byte type mapping for Zen.
    /// </summary>
    public class ZenByteTypeMapping : ByteTypeMapping
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ZenByteTypeMapping" /> class.
        /// </summary>
        /// <param name="storeType">
        /// The database type name.
        /// </param>
        /// <param name="dbType">
        /// The CLR type name.
        /// </param>
        public ZenByteTypeMapping([NotNull] string storeType, System.Data.DbType? dbType = null)
            : base(storeType, dbType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZenByteTypeMapping" /> class.
        /// </summary>
        /// <param name="parameters">Type mapping parameters.</param>
        protected ZenByteTypeMapping(RelationalTypeMapping.RelationalTypeMappingParameters parameters)
            : base(parameters)
        {
        }

        /// <summary>
        /// Clones the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <returns>A clone of the type mapping with the specified parameters.</returns>
        protected override RelationalTypeMapping Clone(RelationalTypeMapping.RelationalTypeMappingParameters parameters)
            => new ZenByteTypeMapping(parameters);

        /// <summary>
        /// Generates the non-null SQL literal.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The sql representation.</returns>
        protected override string GenerateNonNullSqlLiteral(object value)
        {
            // The cast keeps small constants typed as the mapped store type, so comparisons and
            // inserts do not rely on the engine's own integer typing.
            return $"CAST({base.GenerateNonNullSqlLiteral(value)} AS {this.StoreType})";
        }
    }
}
