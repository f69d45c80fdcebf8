/*
 * Throws argument exceptions that name the caller's parameter. Both methods return the value
 * unchanged, so a check can wrap an argument inline.
 */
using System.Runtime.CompilerServices;

namespace Microsoft.EntityFrameworkCore.Utilities;

/// <summary>
/// Argument checks for the provider's public entry points.
/// </summary>
internal static class Check
{
    public static T NotNull<T>([NoEnumeration] T value, [InvokerParameterName] string parameterName)
    {
        if (value is null)
        {
            throw new ArgumentNullException(parameterName);
        }

        return value;
    }

    public static string NotEmpty(string value, [InvokerParameterName] string parameterName)
    {
        NotNull(value, parameterName);

        // Null is rejected first with ArgumentNullException. Because of the Trim, a
        // whitespace-only string such as "   " also counts as empty.
        if (value.Trim().Length == 0)
        {
            throw new ArgumentException($"The string argument '{parameterName}' cannot be empty.", parameterName);
        }

        return value;
    }
}
