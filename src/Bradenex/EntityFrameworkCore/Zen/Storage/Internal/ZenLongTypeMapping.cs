using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore.Storage;

namespace Bradenex.EntityFrameworkCore.Zen.Storage.Internal
{
    /// <summary>
    /// Simple extension of the long type mapping for Zen.
    /// </summary>
    public class ZenLongTypeMapping : LongTypeMapping
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ZenLongTypeMapping" /> class.
        /// </summary>
        /// <param name="storeType">
        /// The database type name.
        /// </param>
        /// <param name="dbType">
        /// The CLR type name.
        /// </param>
        public ZenLongTypeMapping([NotNull] string storeType, System.Data.DbType? dbType = null)
            : base(storeType, dbType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZenLongTypeMapping" /> class.
        /// </summary>
        /// <param name="parameters">Type mapping parameters.</param>
        protected ZenLongTypeMapping(RelationalTypeMapping.RelationalTypeMappingParameters parameters)
            : base(parameters)
        {
        }

        /// <summary>
        /// Clones the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <returns>A clone of the type mapping with the specified parameters.</returns>
        protected override RelationalTypeMapping Clone(RelationalTypeMapping.RelationalTypeMappingParameters parameters)
            => new ZenLongTypeMapping(parameters);

        /// <summary>
        /// Generates the non-null SQL literal.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The sql representation.</returns>
        protected override string GenerateNonNullSqlLiteral(object value)
        {
            // The cast fixes the literal to the mapped store type, e.g. 5 becomes CAST(5 AS <store
            // type>), so the engine does not pick a narrower integer type on its own.
            return $"CAST({base.GenerateNonNullSqlLiteral(value)} AS {this.StoreType})";
        }
    }
}
