using System.Reflection;
using System.Resources;

namespace Bradenex.EntityFrameworkCore.Zen.Internal;

/// <summary>
/// The exception messages of the provider, read from the embedded ZenStrings resource that
/// ZenResources reads the log messages from.
/// </summary>
public static class ZenStrings
{
    private static readonly ResourceManager _resourceManager
        = new("Bradenex.EntityFrameworkCore.Zen.Properties.ZenStrings", typeof(ZenStrings).GetTypeInfo().Assembly);

    /// <summary>
    /// The store type needs a length or precision.
    /// </summary>
    public static string UnqualifiedDataType([CanBeNull] object storeType)
        => Format("UnqualifiedDataType", storeType);

    /// <summary>
    /// The store type of the property needs a length or precision.
    /// </summary>
    public static string UnqualifiedDataTypeOnProperty([CanBeNull] object storeType, [CanBeNull] object property)
        => Format("UnqualifiedDataTypeOnProperty", storeType, property);

    /// <summary>
    /// The property's type can't be an identity column.
    /// </summary>
    public static string IdentityBadType([CanBeNull] object property, [CanBeNull] object entityType, [CanBeNull] object propertyType)
        => Format("IdentityBadType", property, entityType, propertyType);

    /// <summary>
    /// A transient failure was met and the strategy doesn't retry.
    /// </summary>
    public static string TransientExceptionDetected
        => _resourceManager.GetString("TransientExceptionDetected");

    /// <summary>
    /// EF.Functions.Position was given something other than a column to search in.
    /// </summary>
    public static string InvalidColumnNameForPosition
        => _resourceManager.GetString("InvalidColumnNameForPosition");

    private static string Format(string name, params object[] args)
        => string.Format(_resourceManager.GetString(name), args);
}
