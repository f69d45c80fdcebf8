/*
 * Reads a named column from a data reader or data record, returning the type's default instead of
 * a value when the column holds a database null.
 */
using JetBrains.Annotations;
using System.Data.Common;

namespace Bradenex.EntityFrameworkCore.Zen.Scaffolding.Internal
{
    public static class SqlDataReaderExtension
    {
        public static T? GetValueOrDefault<T>(
            [NotNull] this DbDataReader reader,
            [NotNull] string name)
        {
            var ordinal = reader.GetOrdinal(name);
            return !reader.IsDBNull(ordinal)
                ? reader.GetFieldValue<T>(ordinal)
                : default;
        }

        public static T? GetValueOrDefault<T>(
    [NotNull] this DbDataRecord record,
    [NotNull] string name)
        {
            var ordinal = record.GetOrdinal(name);
            // Unlike the reader overload, this unboxes the result of GetValue, so T must match the
            // stored type exactly; for example, a boxed int read as long throws
            // InvalidCastException.
            return !record.IsDBNull(ordinal)
                ? (T)record.GetValue(ordinal)
                : default;
        }

    }
}
