using System.Data;
using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore.Storage;

namespace Bradenex.EntityFrameworkCore.Zen.Storage.Internal
{
    /// <summary>
    /// Customized datetime type mapping for the Zen date, timestamp and timestamp2 types.
    /// </summary>
    public class ZenDateTimeTypeMapping : DateTimeTypeMapping
    {
        /// <summary>
        /// Date literal format constant.
        /// </summary>
        private const string DateFormatConst = "'{0:yyyy-MM-dd}'";

        /// <summary>
        /// Timestamp literal format constant; the fraction is left out when it is zero.
        /// </summary>
        private const string TimestampFormatConst = "'{0:yyyy-MM-dd HH:mm:ss.FFFFFFF}'";

        /// <summary>
        /// Initializes a new instance of the <see cref="ZenDateTimeTypeMapping" /> class.
        /// </summary>
        /// <param name="storeType">
        /// The database type name.
        /// </param>
        /// <param name="dbType">
        /// The CLR type name.
        /// </param>
        public ZenDateTimeTypeMapping([NotNull] string storeType, DbType? dbType = null)
            : base(storeType, dbType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZenDateTimeTypeMapping" /> class.
        /// </summary>
        /// <param name="parameters">The relational type mapping parameters.</param>
        protected ZenDateTimeTypeMapping(RelationalTypeMapping.RelationalTypeMappingParameters parameters)
            : base(parameters)
        {
        }

        /// <summary>
        /// Clones the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <returns>A clone of the type mapping with the specified parameters.</returns>
        protected override RelationalTypeMapping Clone(RelationalTypeMapping.RelationalTypeMappingParameters parameters)
            => new ZenDateTimeTypeMapping(parameters);

        /// <summary>
        /// Gets the value SQL format: a quoted date for the date type, a quoted timestamp otherwise.
        /// </summary>
        /// <value>The value SQL format.</value>
        protected override string SqlLiteralFormatString
            => string.Equals(StoreTypeNameBase, "date", StringComparison.OrdinalIgnoreCase)
                ? DateFormatConst
                : TimestampFormatConst;
    }
}
