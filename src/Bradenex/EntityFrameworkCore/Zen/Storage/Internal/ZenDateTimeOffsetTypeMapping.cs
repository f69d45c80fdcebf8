using System.Data;
using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore.Storage;

namespace Bradenex.EntityFrameworkCore.Zen.Storage.Internal
{
    /// <summary>
    /// Customized datetimeoffset type mapping.
    /// </summary>
    public class ZenDateTimeOffsetTypeMapping : DateTimeOffsetTypeMapping
    {
        /// <summary>
        /// Datetime offset format constant.
        /// </summary>
        private const string DateTimeOffsetFormatConst = "{0:yyyy-MM-ddTHH:mm:ss.fffffffzzz}";

        /// <summary>
        /// Initializes a new instance of the <see cref="ZenDateTimeOffsetTypeMapping" /> class.
        /// </summary>
        /// <param name="storeType">
        /// The database type name.
        /// </param>
        /// <param name="dbType">
        /// The CLR type name.
        /// </param>
        public ZenDateTimeOffsetTypeMapping([NotNull] string storeType, DbType? dbType = System.Data.DbType.DateTime)
            : base(storeType, dbType)
        {
            // Default to DateTime
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZenDateTimeOffsetTypeMapping" /> class.
        /// </summary>
        /// <param name="parameters">The relational type mapping parameters.</param>
        protected ZenDateTimeOffsetTypeMapping(RelationalTypeMapping.RelationalTypeMappingParameters parameters)
            : base(parameters)
        {
        }

        /// <summary>
        /// Clones the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <returns>A clone of the type mapping with the specified parameters.</returns>
        protected override RelationalTypeMapping Clone(RelationalTypeMapping.RelationalTypeMappingParameters parameters)
            => new ZenDateTimeOffsetTypeMapping(parameters);

        /// <summary>
        /// Gets the value SQL format.
        /// </summary>
        /// <value>The value SQL format.</value>
        protected override string SqlLiteralFormatString => "'" + DateTimeOffsetFormatConst + "'";
    }
}
