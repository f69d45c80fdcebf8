using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore.Storage;

namespace Bradenex.EntityFrameworkCore.Zen.Storage.Internal
{
    /// <summary>
    /// Simple extension of the float type mapping for Zen.
    /// </summary>
    public class ZenFloatTypeMapping : FloatTypeMapping
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ZenFloatTypeMapping" /> class.
        /// </summary>
        /// <param name="storeType">
        /// The database type name.
        /// </param>
        /// <param name="dbType">
        /// The CLR type string.
        /// </param>
        public ZenFloatTypeMapping([NotNull] string storeType, System.Data.DbType? dbType = null)
            : base(storeType, dbType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZenFloatTypeMapping" /> class.
        /// </summary>
        /// <param name="parameters">Type mapping parameters.</param>
        protected ZenFloatTypeMapping(RelationalTypeMapping.RelationalTypeMappingParameters parameters)
            : base(parameters)
        {
        }

        /// <summary>
        /// Clones the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <returns>A clone of the type mapping with the specified parameters.</returns>
        protected override RelationalTypeMapping Clone(RelationalTypeMapping.RelationalTypeMappingParameters parameters)
            => new ZenFloatTypeMapping(parameters);

        /// <summary>
        /// Gets a SQL literal for a non-null value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The sql representation.</returns>
        protected override string GenerateNonNullSqlLiteral(object value)
        {
            // The base literal is wrapped in a cast to the store type, so the engine types a
            // constant like 1.5 as this float column type instead of guessing it.
            return $"CAST({base.GenerateNonNullSqlLiteral(value)} AS {this.StoreType})";
        }
    }
}
