using Microsoft.EntityFrameworkCore.Storage;

namespace Bradenex.EntityFrameworkCore.Zen.Storage.Internal {
    using System.Data;
    using Pervasive.Data.SqlClient;
    using System.Data.Common;

    /// <summary>
    /// Simple extension of the string type mapping for zen.
    /// </summary>
    public class ZenStringTypeMapping : StringTypeMapping
    {
        /// <summary>
        /// Maximum size of a unicode character.
        /// </summary>
        private const int UnicodeMax = 4000;

        /// <summary>
        /// Maximum size of an ansi character.
        /// </summary>
        private const int AnsiMax = 8000;

        #region Fields

        /// <summary>
        /// The (potential) UTF16 database type.
        /// </summary>
        private readonly PsqlDbType? _sqlDbType;

        /// <summary>
        /// Maxmimum size of the parameter.
        /// </summary>
        private readonly int _maxSpecificSize;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ZenStringTypeMapping" /> class.
        /// </summary>
        /// <param name="storeType">The store type; when none is given it follows from the facets.</param>
        /// <param name="unicode">if set to <c>true</c> [unicode].</param>
        /// <param name="size">The size.</param>
        /// <param name="fixedLength">if set to <c>true</c> [fixed length].</param>
        /// <param name="sqlDbType">Psql datatype.</param>
        /// <param name="storeTypePostfix">A value indicating how the store type should be modified to accommodate facets.</param>
        public ZenStringTypeMapping(
            string storeType,
            bool unicode = false,
            int? size = null,
            bool fixedLength = false,
            PsqlDbType? sqlDbType = null,
            StoreTypePostfix storeTypePostfix = StoreTypePostfix.Size)
            : this(
                new RelationalTypeMapping.RelationalTypeMappingParameters(
                    new CoreTypeMapping.CoreTypeMappingParameters(typeof(string)),
                    string.IsNullOrEmpty(storeType) ? GetStoreName(unicode, fixedLength) : storeType,
                    storeTypePostfix,
                    GetDbType(unicode, fixedLength),
                    unicode,
                    size,
                    fixedLength),
                sqlDbType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZenStringTypeMapping" /> class.
        /// </summary>
        /// <param name="parameters">RelationalTypeMappingParameters instance.</param>
        /// <param name="sqlDbType">Psql datatype.</param>
        protected ZenStringTypeMapping(
            RelationalTypeMapping.RelationalTypeMappingParameters parameters,
            PsqlDbType? sqlDbType)
            : base(parameters)
        {
            // Computed once here, so every parameter gets the same size, capped to the column type
            // maximum.
            _maxSpecificSize = CalculateSize(parameters.Unicode, parameters.Size);
            _sqlDbType = sqlDbType;
        }

        /// <summary>
        /// Clones the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <returns>A clone of the type mapping with the specified parameters.</returns>
        protected override RelationalTypeMapping Clone(RelationalTypeMapping.RelationalTypeMappingParameters parameters)
        {
            // The PsqlDbType is carried over into each clone.
            return new ZenStringTypeMapping(parameters, this._sqlDbType);
        }

        /// <summary>
        /// Configures the parameter by setting the size.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        protected override void ConfigureParameter(DbParameter parameter)
        {
            // Values that fit get the same size, so one parameter shape is reused; a longer value
            // gets -1, so it is sent whole instead of cut to the size.
            var length = (parameter.Value as string)?.Length;
            parameter.Size = length == null || length <= _maxSpecificSize ? _maxSpecificSize : -1;
        }

        /// <summary>
        /// Returns SQL that represents the given store value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The SQL literal.</returns>
        protected override string GenerateNonNullSqlLiteral(object value)
        {
            // EscapeSqlLiteral doubles single quotes, so a value such as O'Neil cannot end the
            // literal early.
            return "'" + EscapeSqlLiteral((string)value) + "'";
        }

        /// <summary>
        /// Gets the type of the store from the facets.
        /// </summary>
        /// <param name="unicode">if set to <c>true</c> [unicode].</param>
        /// <param name="fixedLength">if set to <c>true</c> [fixed length].</param>
        /// <returns>The store type name.</returns>
        private static string GetStoreName(bool unicode, bool fixedLength)
        {
            if (!unicode)
            {
                return fixedLength ? "char" : "varchar";
            }

            return fixedLength ? "nchar" : "nvarchar";
        }

        /// <summary>
        /// Gets the db type from the unicode settings.
        /// </summary>
        /// <param name="unicode">if set to <c>true</c> [unicode].</param>
        /// <param name="fixedLength">if set to <c>true</c> [fixed length].</param>
        /// <returns>The DB type.</returns>
        private static DbType? GetDbType(bool unicode, bool fixedLength)
        {
            if (!unicode)
            {
                return System.Data.DbType.AnsiString;
            }

            if (!fixedLength)
            {
                return null;
            }

            return System.Data.DbType.String;
        }

        /// <summary>
        /// Calculates the size of the string.
        /// </summary>
        /// <param name="unicode">if set to <c>true</c> [unicode].</param>
        /// <param name="size">The size.</param>
        /// <returns>The parameter size.</returns>
        private static int CalculateSize(bool unicode, int? size)
        {
            if (!unicode)
            {
                // Non-Unicode sizes that are missing or above 8000 become 8000. A size of 100
                // stays 100.
                return size == null || size > AnsiMax ? AnsiMax : size.Value;
            }

            // Unicode sizes are capped at 4000 in the same way.
            return size == null || size > UnicodeMax
                ? UnicodeMax
                : size.Value;
        }
    }
}
