using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Bradenex.EntityFrameworkCore.Zen.Internal;

/// <summary>
/// The relational model validation, plus a warning for each decimal property that is left to the
/// default decimal(18, 2).
/// </summary>
public class ZenModelValidator : RelationalModelValidator
{
    public ZenModelValidator(
        [NotNull] ModelValidatorDependencies dependencies,
        [NotNull] RelationalModelValidatorDependencies relationalDependencies)
        : base(dependencies, relationalDependencies)
    {
    }

    public override void Validate(IModel model, IDiagnosticsLogger<DbLoggerCategory.Model.Validation> logger)
    {
        base.Validate(model, logger);

        ValidateDefaultDecimalMapping(model, logger);
    }

    /// <summary>
    /// A decimal property with neither a column type nor a precision gets the default mapping.
    /// </summary>
    protected virtual void ValidateDefaultDecimalMapping(
        [NotNull] IModel model,
        [NotNull] IDiagnosticsLogger<DbLoggerCategory.Model.Validation> logger)
    {
        foreach (var property in model.GetEntityTypes().SelectMany(t => t.GetDeclaredProperties()))
        {
            if (property.ClrType.UnwrapNullableType() == typeof(decimal)
                && property.FindAnnotation(RelationalAnnotationNames.ColumnType) == null
                && property.GetPrecision() == null)
            {
                logger.DecimalTypeDefaultWarning(property);
            }
        }
    }
}
