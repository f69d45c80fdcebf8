/*
 * Adds a check on a DatabaseFacade that tells whether the context uses the Zen provider, by
 * matching its provider name against the simple name of the assembly that defines
 * ZenOptionsExtension.
 */
using System;
using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Utilities;
using Bradenex.EntityFrameworkCore.Zen.Infrastructure.Internal;
using System.Reflection;

namespace Microsoft.EntityFrameworkCore
{
    public static class ZenDatabaseFacadeExtensions
    {
        public static bool IsZen([NotNull] this DatabaseFacade database)
        {
           
            // The match is ordinal, so a name that differs only in letter case gives false.
            return database.ProviderName.Equals(
                        typeof(ZenOptionsExtension).GetTypeInfo().Assembly.GetName().Name,
                        StringComparison.Ordinal);
        }
    }
}
