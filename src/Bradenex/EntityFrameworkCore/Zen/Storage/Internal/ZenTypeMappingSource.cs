/*
 * Resolves the relational type mapping for a property or column, either from a store type name or
 * from a CLR type. The constructor creates each mapping instance once and indexes them in two
 * tables: one by case-insensitive store type name, one by CLR type. FindMapping asks
 * FindRawMapping, which tries the name first and the CLR type second, clones any hit with the
 * requested facets, and otherwise falls back to the base class. Strings and byte arrays have no
 * table entry and get mappings sized per request, and ValidateMapping rejects a mapping whose
 * store type is in a disallowed set.
 */
using Bradenex.EntityFrameworkCore.Zen.Internal;
using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Pervasive.Data.SqlClient;
using System.Data;

#nullable disable

namespace Bradenex.EntityFrameworkCore.Zen.Storage.Internal
{
    public class ZenTypeMappingSource : RelationalTypeMappingSource
    {
        private readonly FloatTypeMapping
       _float;

        private readonly ZenByteTypeMapping
            _byte;

        private readonly SByteTypeMapping
            _sByte;

        private readonly ZenShortTypeMapping
           _short;

        private readonly ZenLongTypeMapping
             _long;

        private readonly IntTypeMapping
             _integer;

        private readonly ZenBoolTypeMapping
               _bool;

        /// <summary>
        /// Unicode and ANSI each get fixed, variable and unbounded variants; FindRawMapping returns
        /// the two unbounded ones, which use no store type postfix, whenever a string request ends
        /// up with no size.
        /// </summary>
        private readonly ZenStringTypeMapping
            _fixedLengthUnicodeString,
            _variableLengthUnicodeString,
            _variableLengthMaxUnicodeString,
            _fixedLengthAnsiString,
            _variableLengthAnsiString,
            _variableLengthMaxAnsiString;

        /// <summary>
        /// The unbounded mapping answers byte[] requests without a size; the other one serves only
        /// the binary store type name.
        /// </summary>
        private readonly ZenByteArrayTypeMapping
            _variableLengthBinary,
            _variableLengthMaxBinary;

        /// <summary>
        /// The DateTime CLR type defaults to _datetime2 (timestamp2), while the name timestamp
        /// resolves to _datetime.
        /// </summary>
        private readonly ZenDateTimeTypeMapping
            _date,
             _datetime,
            _datetime2;


        private readonly DoubleTypeMapping
             _double;


        private readonly ZenDateTimeOffsetTypeMapping
        _datetimeoffset;

        private readonly GuidTypeMapping
          _uniqueidentifier;

        /// <summary>
        /// _decimal is the CLR default for decimal; _numeric serves three store type names, and
        /// _money renders currency with no postfix.
        /// </summary>
        private readonly DecimalTypeMapping
        _decimal, _decimalUBigInt, _numeric, _money;

        private readonly TimeSpanTypeMapping
           _time;

        /// <summary>
        /// Default mapping per CLR type, used only when no store type name is given or the name is
        /// not in _storeTypeMappings.
        /// </summary>
        private readonly Dictionary<Type, RelationalTypeMapping>
            _clrTypeMappings;

        /// <summary>
        /// Several names share one instance; for example, identity resolves to _integer, whose
        /// StoreType is integer.
        /// </summary>
        private readonly Dictionary<string, RelationalTypeMapping>
            _storeTypeMappings;

        /// <summary>
        /// Compared case-insensitively against a mapping's whole StoreType string; every name here
        /// is also a key of _storeTypeMappings.
        /// </summary>
        private readonly HashSet<string> _disallowedMappings;

        /// <summary>
        ///     Initializes a new instance of this class.
        /// </summary>
        /// <param name="dependencies"> Parameter object containing dependencies for this service. </param>
        /// <param name="relationalDependencies"> Parameter object containing relational dependencies for this service. </param>
        public ZenTypeMappingSource(
             [NotNull] TypeMappingSourceDependencies dependencies,
             [NotNull] RelationalTypeMappingSourceDependencies relationalDependencies)
              : base(dependencies, relationalDependencies)
        {

            _float = new ZenFloatTypeMapping("float");
            _byte = new ZenByteTypeMapping("utinyint", DbType.Byte);
            _sByte = new SByteTypeMapping("tinyint", DbType.SByte);
            _short = new ZenShortTypeMapping("smallint", DbType.Int16);
            _long = new ZenLongTypeMapping("bigint", DbType.Int64);
            _integer = new IntTypeMapping("integer", DbType.Int32);
            _bool = new ZenBoolTypeMapping("bit");



            _fixedLengthUnicodeString = new ZenStringTypeMapping("", unicode: true, fixedLength: true, size: null);
            _variableLengthUnicodeString = new ZenStringTypeMapping("", unicode: true, fixedLength: false, size: null);
            _variableLengthMaxUnicodeString = new ZenStringTypeMapping("nlongvarchar", unicode: true, fixedLength: false, storeTypePostfix: StoreTypePostfix.None, size: null);
            _fixedLengthAnsiString = new ZenStringTypeMapping("", unicode: false, fixedLength: true, size: null);
            _variableLengthAnsiString = new ZenStringTypeMapping("", unicode: false, fixedLength: false, size: null);
            _variableLengthMaxAnsiString = new ZenStringTypeMapping("longvarchar", unicode: false, fixedLength: false, storeTypePostfix: StoreTypePostfix.None, size: null);

            _variableLengthBinary = new ZenByteArrayTypeMapping("");
            _variableLengthMaxBinary = new ZenByteArrayTypeMapping("longvarbinary", storeTypePostfix: StoreTypePostfix.None, size: null);

            _date = new ZenDateTimeTypeMapping("date", DbType.Date);
            _datetime = new ZenDateTimeTypeMapping("timestamp", DbType.DateTime2);
            _datetime2 = new ZenDateTimeTypeMapping("timestamp2", DbType.DateTime2);

            _double = new ZenDoubleTypeMapping("double");
            _datetimeoffset = new ZenDateTimeOffsetTypeMapping("datetime", System.Data.DbType.DateTime2);

            _uniqueidentifier = new GuidTypeMapping("uniqueidentifier", DbType.Guid);

            // With the PrecisionAndScale postfix, a decimal property without facets gets precision
            // 18 and scale 2 written into its store type.
            _decimal = new ZenDecimalTypeMapping("decimal", precision: 18, scale: 2, storeTypePostfix: StoreTypePostfix.PrecisionAndScale);
            _decimalUBigInt = new ZenDecimalTypeMapping("decimal");
            _numeric = new ZenDecimalTypeMapping("numeric", storeTypePostfix: StoreTypePostfix.PrecisionAndScale);

            _money = new ZenDecimalTypeMapping("currency", precision: null, scale: null, storeTypePostfix: StoreTypePostfix.None);

            _time = new TimeSpanTypeMapping("time", DbType.Time);

            _disallowedMappings = new HashSet<string>(new[] { "binary", "char", "varchar", "nchar", "nvarchar", "numeric", "numericsa", "numericsts" }, StringComparer.OrdinalIgnoreCase);

            // There is no entry for string or byte[], because FindRawMapping builds those from the
            // requested size and unicode facets.
            _clrTypeMappings = new() {
                    { typeof(int), _integer },
                    { typeof(long), _long },
                    { typeof(DateTime), _datetime2},
                    { typeof(Guid), _uniqueidentifier },
                    { typeof(bool), _bool },
                    { typeof (byte), _byte },
                    { typeof(sbyte), _sByte },
                    { typeof(double), _double },
                    { typeof(DateTimeOffset), _datetimeoffset },
                    { typeof(short), _short },

                    { typeof(float), _float },
                    { typeof(decimal), _decimal },

                    { typeof(TimeSpan), _time }
                };

            #region type name mapping
            // Case-insensitive, so INTEGER and integer find the same mapping.
            _storeTypeMappings = new(StringComparer.OrdinalIgnoreCase)
            {
                { "nvarchar",        _variableLengthUnicodeString },
                { "nchar",          _fixedLengthUnicodeString },

                { "varchar",    _variableLengthAnsiString },
                { "char",   _fixedLengthAnsiString },

                { "nlongvarchar",   _variableLengthMaxUnicodeString },
                { "longvarchar",    _variableLengthMaxAnsiString },

                { "integer",    _integer },
                {  "identity",   _integer },

                { "smallint",   _short },
                 {  "smallidentity", _short },

                {  "utinyint", _byte },
                {  "tinyint",   _sByte },

                {  "bigint",   _long },
                 {  "bigidentity",   _long },

                {  "bit",    _bool },


                { "longvarbinary", _variableLengthMaxBinary },
                {"binary", _variableLengthBinary },

                  {  "decimal", _decimal },
                  {  "currency",   _money },
                 {  "numeric", _numeric },
                 {  "numericsa", _numeric },
                 {  "numericsts", _numeric },



                  {  "uniqueidentifier", _uniqueidentifier },
                    {  "double", _double },
                  {  "float", _float },
                 {  "real", _float },
                   {  "bfloat4", _float },
                   {  "bfloat8", _double },
                   {  "ubigint", _decimalUBigInt},
                   {  "uinteger", _long},
                   {  "usmallint", _integer},

                      {  "datetime", _datetimeoffset },
                      {  "date", _date },
                      {  "time", _time },
                {  "timestamp", _datetime },
                {  "timestamp2", _datetime2 },
                      { "autotimestamp", _datetime2 }
    };
            #endregion type name mapping

        }

        /// <summary>
        ///     Checks whether or not the given <see cref="CoreTypeMapping" /> is a valid mapping on the given property or field.
        /// </summary>
        /// <param name="mapping">The mapping to validate.</param>
        /// <param name="property">The property to validate the mapping for, or <see langword="null" /> if validating a field.</param>
        /// <exception cref="ArgumentException">Thrown if the given property is invalid for the given mapping.</exception>
        protected override void ValidateMapping(CoreTypeMapping mapping, IProperty property)
        {
            var storeType = (mapping as RelationalTypeMapping)?.StoreType;

            if (_disallowedMappings.Contains(storeType))
            {
                // A null property means a field is being validated, so the message cannot name a
                // property.
                if (property == null)
                {
                    throw new ArgumentException(ZenStrings.UnqualifiedDataType(storeType));
                }

                throw new ArgumentException(ZenStrings.UnqualifiedDataTypeOnProperty(storeType, property.Name));
            }
        }

        /// <summary>
        ///     The default mapping, or null, if there is no default mapping.
        /// </summary>
        protected override RelationalTypeMapping? FindMapping(in RelationalTypeMappingInfo mappingInfo)
         => FindRawMapping(mappingInfo) is { } mapping
               ? mapping.Clone(mappingInfo with { Size = mapping.Size ?? mappingInfo.Size })
               : base.FindMapping(in mappingInfo);

        /// <summary>
        /// FindMapping clones the result with the caller's facets but keeps any size the raw
        /// mapping already has, so a size chosen here is not replaced. A null result sends
        /// FindMapping to the base class.
        /// </summary>
        private RelationalTypeMapping? FindRawMapping(RelationalTypeMappingInfo mappingInfo)
        {
            var clrType = mappingInfo.ClrType;
            var storeTypeName = mappingInfo.StoreTypeName;
            var storeTypeBaseName = mappingInfo.StoreTypeNameBase;

            // The full name is tried first, then the base name; for example, decimal(10,2) misses
            // and decimal hits.
            if (storeTypeName != null
                && (_storeTypeMappings.TryGetValue(storeTypeName, out var mapping)
                || _storeTypeMappings.TryGetValue(storeTypeBaseName, out mapping)))
            {
                // A name hit whose CLR type differs from the requested one returns null and does
                // not fall through to the CLR table. For example, integer requested with long
                // yields null here.
                return clrType == null || mapping.ClrType == clrType
                    ? mapping
                    : null;
            }

            // This is reached only when no store type name was given or neither form of the name
            // was found.
            if (clrType != null)
            {
                if (_clrTypeMappings.TryGetValue(clrType, out var clrMapping))
                {
                    return clrMapping;
                }

                if (clrType == typeof(string))
                {
                    var isAnsi = mappingInfo.IsUnicode == false;
                    var isFixedLength = mappingInfo.IsFixedLength == true;

                    // Unicode gets half the ANSI limits: 4000 against 8000 characters, and 126
                    // against 254 as the default size for keys and indexes.
                    var maxSize = isAnsi ? 8000 : 4000;
                    var keyOrIndexSize = isAnsi ? 254 : 126;

                    // An explicit size wins; otherwise keys and indexes get the default size, and
                    // other strings get null, meaning unbounded.
                    var size = mappingInfo.Size ?? (mappingInfo.IsKeyOrIndex
                        ? keyOrIndexSize
                        : null);

                    // A null size compares false here. For example, Unicode size 5000 exceeds
                    // 4000: a variable-length string becomes unbounded (nlongvarchar), while a
                    // fixed-length one is clamped to 4000.
                    if (size > maxSize)
                    {
                        size = isFixedLength ? maxSize : null;
                    }

                    // A sized request yields a new mapping on each call rather than a shared
                    // instance.
                    return size == null
                        ? isAnsi ? _variableLengthMaxAnsiString
                        : _variableLengthMaxUnicodeString
                        : new ZenStringTypeMapping(null, unicode: !isAnsi, size: size, fixedLength: isFixedLength);
                }

                // Follows the same rule as strings, with one 8000 limit and a default of 255 for
                // keys and indexes; for example, a non-fixed size of 9000 becomes longvarbinary.
                if (clrType == typeof(byte[]))
                {
                    var isFixedLength = mappingInfo.IsFixedLength == true;
                    var maxSize = 8000;
                    var size = mappingInfo.Size ?? (mappingInfo.IsKeyOrIndex
                        ? 255
                        : null);

                    if (size > maxSize)
                    {
                        size = isFixedLength ? maxSize : null;
                    }

                    return size == null
                        ? _variableLengthMaxBinary
                        : new ZenByteArrayTypeMapping(null, size: size, fixedLength: isFixedLength);
                }
            }

            // Any other CLR type without a table entry lands here, so FindMapping falls back to
            // the base class.
            return null;
        }


    }

}
