namespace Microsoft.EntityFrameworkCore;

/// <summary>
///     Defines how values are generated for a property on Zen.
/// </summary>
public enum ZenValueGenerationStrategy
{
    /// <summary>
    ///     No Zen-specific strategy.
    /// </summary>
    None,

    /// <summary>
    ///     A Zen identity column (SMALLIDENTITY, IDENTITY or BIGIDENTITY) numbers the value.
    /// </summary>
    IdentityColumn
}
