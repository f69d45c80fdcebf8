using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore.Storage;

namespace Bradenex.EntityFrameworkCore.Zen.Storage.Internal
{
    /// <summary>
    /// Simple extension of the bool type mapping for Zen: a bit column holding 1 or 0.
    /// </summary>
    public class ZenBoolTypeMapping : BoolTypeMapping
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ZenBoolTypeMapping" /> class.
        /// </summary>
        /// <param name="storeType">
        /// The database type name.
        /// </param>
        public ZenBoolTypeMapping([NotNull] string storeType)
            : base(storeType, System.Data.DbType.Boolean)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZenBoolTypeMapping" /> class.
        /// </summary>
        /// <param name="parameters">Type mapping parameters.</param>
        protected ZenBoolTypeMapping(RelationalTypeMapping.RelationalTypeMappingParameters parameters)
            : base(parameters)
        {
        }

        /// <summary>
        /// Clones the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <returns>A clone of the type mapping with the specified parameters.</returns>
        protected override RelationalTypeMapping Clone(RelationalTypeMapping.RelationalTypeMappingParameters parameters)
            => new ZenBoolTypeMapping(parameters);
    }
}
