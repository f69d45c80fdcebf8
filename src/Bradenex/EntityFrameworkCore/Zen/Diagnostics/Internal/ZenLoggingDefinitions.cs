/*
 * Holds one cached event definition per provider log message; each field starts null and is filled
 * on first use by the matching ZenResources accessor, which casts the logger's definitions to this
 * type.
 */
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.Logging;

namespace Bradenex.EntityFrameworkCore.Zen.Diagnostics.Internal
{
    public class ZenLoggingDefinitions : RelationalLoggingDefinitions
    {
        public EventDefinitionBase? LogDefaultDecimalTypeColumn;
        public EventDefinitionBase? LogFoundColumn;
        public EventDefinitionBase? LogFoundForeignKey;
        public EventDefinitionBase? LogFoundTable;
        public EventDefinitionBase? LogFoundIndex;
        public EventDefinitionBase? LogFoundPrimaryKey;
    }
}
