using System.Data;
using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore.Storage;

namespace Bradenex.EntityFrameworkCore.Zen.Storage.Internal
{
    /// <summary>
    /// Simple extension of the byte array type mapping for Zen.
    /// </summary>
    public class ZenByteArrayTypeMapping : ByteArrayTypeMapping
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ZenByteArrayTypeMapping" /> class.
        /// </summary>
        /// <param name="storeType">
        /// The database type name; when none is given the mapping is binary(size).
        /// </param>
        /// <param name="size">The size of the binary.</param>
        /// <param name="fixedLength">Whether the binary is of fixed length.</param>
        /// <param name="storeTypePostfix">A value indicating how the store type should be modified to accommodate facets.</param>
        public ZenByteArrayTypeMapping(
            [CanBeNull] string storeType,
            int? size = null,
            bool fixedLength = false,
            StoreTypePostfix storeTypePostfix = StoreTypePostfix.Size)
            : base(new RelationalTypeMapping.RelationalTypeMappingParameters(
                new CoreTypeMapping.CoreTypeMappingParameters(typeof(byte[])),
                string.IsNullOrEmpty(storeType) ? "binary" : storeType,
                storeTypePostfix,
                System.Data.DbType.Binary,
                size: size,
                fixedLength: fixedLength))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZenByteArrayTypeMapping" /> class.
        /// </summary>
        /// <param name="parameters">Type mapping parameters.</param>
        protected ZenByteArrayTypeMapping(RelationalTypeMapping.RelationalTypeMappingParameters parameters)
            : base(parameters)
        {
        }

        /// <summary>
        /// Clones the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <returns>A clone of the type mapping with the specified parameters.</returns>
        protected override RelationalTypeMapping Clone(RelationalTypeMapping.RelationalTypeMappingParameters parameters)
            => new ZenByteArrayTypeMapping(parameters);
    }
}
