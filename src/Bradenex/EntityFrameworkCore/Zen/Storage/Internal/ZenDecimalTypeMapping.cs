using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore.Storage;

namespace Bradenex.EntityFrameworkCore.Zen.Storage.Internal
{
    using System.Data;
    using System.Data.Common;

    /// <summary>
    /// Simple extension of the decimal type mapping for Zen.
    /// </summary>
    public class ZenDecimalTypeMapping : DecimalTypeMapping
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ZenDecimalTypeMapping" /> class.
        /// </summary>
        /// <param name="storeType">
        /// The database type name.
        /// </param>
        /// <param name="dbType">
        /// The CLR type name.
        /// </param>
        /// <param name="precision">The precision.</param>
        /// <param name="scale">The scale.</param>
        /// <param name="storeTypePostfix">A value indicating how the store type should be modified to accommodate facets.</param>
        public ZenDecimalTypeMapping(
            [NotNull] string storeType,
            DbType? dbType = null,
            int? precision = null,
            int? scale = null,
            StoreTypePostfix storeTypePostfix = StoreTypePostfix.None)
            : base(new RelationalTypeMapping.RelationalTypeMappingParameters(
                new CoreTypeMapping.CoreTypeMappingParameters(typeof(decimal)), storeType, storeTypePostfix, dbType)
                .WithPrecisionAndScale(precision, scale))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZenDecimalTypeMapping" /> class.
        /// </summary>
        /// <param name="parameters">Type mapping parameters.</param>
        protected ZenDecimalTypeMapping(RelationalTypeMapping.RelationalTypeMappingParameters parameters)
            : base(parameters)
        {
        }

        /// <summary>
        /// Clones the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <returns>A clone of the type mapping with the specified parameters.</returns>
        protected override RelationalTypeMapping Clone(RelationalTypeMapping.RelationalTypeMappingParameters parameters)
            => new ZenDecimalTypeMapping(parameters);

        /// <summary>
        /// Hides how to set the store type script on a parameter. Keeps the parameters simple.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        protected override void ConfigureParameter(DbParameter parameter)
        {
            // The base sets precision and scale first; this override only adds the size.
            base.ConfigureParameter(parameter);

            // A null size leaves the parameter size as the base set it. Size -1 is left untouched
            // too, so no negative size reaches the provider.
            if (Size != null)
            {
                // If is (max), then it's -1
                if (Size != -1)
                {
                    // Configure any size here.
                    parameter.Size = Size.Value;
                }
            }
        }
    }
}
