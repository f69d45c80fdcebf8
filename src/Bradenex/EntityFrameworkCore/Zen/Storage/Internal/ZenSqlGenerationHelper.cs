using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Utilities;

namespace Bradenex.EntityFrameworkCore.Zen.Storage.Internal
{
    using System.Text;

    /// <summary>
    /// Custom SQL Syntax manager for Zen
    /// </summary>
    public class ZenSqlGenerationHelper : RelationalSqlGenerationHelper
    {
        public ZenSqlGenerationHelper([NotNull] RelationalSqlGenerationHelperDependencies dependencies)
            : base(dependencies)
        {
        }

        /// <summary>
        /// Generates a valid SQL parameter name string for the dialect this generator creates.
        /// This SQL should not be qualified or delimited.
        /// Note that name must be approriate to the dialect generated, including any client side parameter name prefixes.
        /// </summary>
        /// <param name="name">The unqualified name.</param>
        /// <returns>The SQL parameter name.</returns>
        public override string GenerateParameterName(string name)
        {
            // A name already wrapped in !! is returned as it is, so calling this twice never
            // doubles the markers.
            if (name.StartsWith("!!") && name.EndsWith("!!"))
            {
                return name;
            }

            // Parameters are written as !!name!!, e.g. p0 becomes !!p0!!.
            return "!!" + name + "!!";
        }

        /// <summary>
        /// Generates a valid SQL parameter name string for the dialect this generator creates.
        /// This SQL should not be qualified or delimited.
        /// Note that name must be approriate to the dialect generated, including any client side parameter name prefixes.
        /// </summary>
        /// <param name="name">The unqualified name.</param>
        /// <returns>The SQL parameter name.</returns>
        public override void GenerateParameterName(StringBuilder builder, string name)
        {
            builder.Append(this.GenerateParameterName(name));
        }
        
        /// <summary>
        /// Delimits the identifier.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <returns>The delimited identifier.</returns>
        public override string DelimitIdentifier(string identifier)
            => "\"" + Check.NotEmpty(GetUniqueString(identifier, 20), nameof(identifier)) + "\"";

        /// <summary>
        /// Appends the delimited identifier.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <param name="identifier">The identifier.</param>
        public override void DelimitIdentifier(StringBuilder builder, string identifier)
        {
            // Checked here as well as in the overload, so an empty name throws before anything is
            // appended.
            Check.NotEmpty(identifier, nameof(identifier));

            builder.Append(this.DelimitIdentifier(identifier));
        }

        /// <summary>
        /// Gets the unique version of the string.
        /// There is a 20 length constraint on EVERYTHING in Zen (tables/indexes/keys etc.) Ensure everything is unique.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="maxLength">Maximum length.</param>
        /// <returns>The unique string.</returns>
        private string GetUniqueString(string value, int maxLength)
        {
            // Names of 20 characters or less stay as they are. Longer ones keep a prefix, then an
            // underscore and a decimal hash. A hash of 10 digits leaves a 9-character prefix: 9 +
            // 1 + 10 = 20.
            if (value.Length > maxLength)
            {
                // firstly, take a stable hashcode of the value, so the same name is produced on every run.
                var hashCode = GetStableHashCode(value).ToString();
                // then substring maxLength - (hashcode.length + 1) i.e. shorten it and add an underscore.
                value = value.Substring(0, maxLength - (hashCode.Length + 1)) + "_" + hashCode;
            }

            return value;
        }

        /// <summary>
        /// Computes a hash code of the string that does not change between processes.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The hash code.</returns>
        private static uint GetStableHashCode(string value)
        {
            // FNV-1a 32-bit offset basis and prime. The uint arithmetic wraps on overflow, which
            // the hash relies on.
            uint hash = 2166136261;
            foreach (var character in value)
            {
                hash = (hash ^ character) * 16777619;
            }

            return hash;
        }
    }
}
