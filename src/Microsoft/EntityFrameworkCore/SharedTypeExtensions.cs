namespace Microsoft.EntityFrameworkCore;

/// <summary>
/// Type helpers used by the translators and the value generation rules.
/// </summary>
internal static class SharedTypeExtensions
{
    public static Type UnwrapNullableType(this Type type)
        => Nullable.GetUnderlyingType(type) ?? type;

    /// <summary>
    /// True for the signed and unsigned integer types, nullable or not.
    /// </summary>
    public static bool IsInteger(this Type type)
    {
        type = type.UnwrapNullableType();

        return type == typeof(int)
            || type == typeof(long)
            || type == typeof(short)
            || type == typeof(byte)
            || type == typeof(uint)
            || type == typeof(ulong)
            || type == typeof(ushort)
            || type == typeof(sbyte)
            || type == typeof(char);
    }
}
