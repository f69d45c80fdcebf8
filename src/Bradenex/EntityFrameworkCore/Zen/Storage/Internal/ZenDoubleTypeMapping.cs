using System;
using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore.Storage;

namespace Bradenex.EntityFrameworkCore.Zen.Storage.Internal
{
    /// <summary>
    /// Simple extension of the double type mapping for Zen.
    /// </summary>
    public class ZenDoubleTypeMapping : DoubleTypeMapping
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ZenDoubleTypeMapping" /> class.
        /// </summary>
        /// <param name="storeType">
        /// The database type name.
        /// </param>
        /// <param name="dbType">
        /// The CLR type name.
        /// </param>
        public ZenDoubleTypeMapping([NotNull] string storeType, System.Data.DbType? dbType = null)
            : base(storeType, dbType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZenDoubleTypeMapping" /> class.
        /// </summary>
        /// <param name="parameters">Type mapping parameters.</param>
        protected ZenDoubleTypeMapping(RelationalTypeMapping.RelationalTypeMappingParameters parameters)
            : base(parameters)
        {
        }

        /// <summary>
        /// Clones the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <returns>A clone of the type mapping with the specified parameters.</returns>
        protected override RelationalTypeMapping Clone(RelationalTypeMapping.RelationalTypeMappingParameters parameters)
            => new ZenDoubleTypeMapping(parameters);

        /// <summary>
        /// Gets a SQL literal for a non-null value.
        /// All double values are appended with "E0" to support Zen's inability to convert from int to double.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The sql representation.</returns>
        protected override string GenerateNonNullSqlLiteral(object value)
        {
            // The base literal decides the format; this method only adds a suffix when it lacks an
            // exponent.
            var result = base.GenerateNonNullSqlLiteral(value);
            var doubleValue = Convert.ToDouble(value);

            // Literals that already carry an exponent, and NaN or infinity, are returned
            // unchanged, because appending E0 would make them invalid.
            if (result.Contains("E") || result.Contains("e") || double.IsNaN(doubleValue) || double.IsInfinity(doubleValue))
            {
                // If Epsilon is disabled it uses simple E i.e. 1.1879296E 1
                return result;
            }

            // Adding E0 makes the engine read the literal as a floating value rather than an
            // integer, e.g. 3 becomes 3E0.
            return result + "E0";
        }
    }
}
