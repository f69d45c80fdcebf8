/*
 * Lets scaffolding write the provider call that configures a generated context.
 * GenerateUseProvider builds a code fragment for the UseZen method, which is found once by
 * reflection and cached. The connection string is always the first argument, and any provider
 * options follow as a lambda over parameter x.
 */
using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore.Scaffolding;
using System.Reflection;

#nullable disable

namespace Bradenex.EntityFrameworkCore.Zen.Scaffolding.Internal
{
    public class ZenCodeGenerator : ProviderCodeGenerator
    {

        public ZenCodeGenerator([NotNull] ProviderCodeGeneratorDependencies dependencies)
            : base(dependencies)
        {
        }

        public override MethodCallCodeFragment? GenerateUseProvider(
         string connectionString,
         MethodCallCodeFragment providerOptions)
            => new(
                _useZenMethodInfo,
                providerOptions == null
                    ? new object[] { connectionString }
                    : new object[] { connectionString, new NestedClosureCodeFragment("x", providerOptions) });

        /// <summary>
        /// Takes the first public method named UseZen in the order reflection returns them, so it
        /// does not pick between overloads.
        /// </summary>
        private static readonly MethodInfo? _useZenMethodInfo
            = typeof(ZenDbContextOptionsExtensions).GetMethods()
                .Where(m => m.Name == nameof(ZenDbContextOptionsExtensions.UseZen))
                .FirstOrDefault();
    }
}
