/*
 * Registers the provider's services with Entity Framework Core and describes its options to it.
 * Entity Framework reads Info for the service-provider hash and debug output, calls ApplyServices
 * to add the provider's services, and calls Clone, which uses the copy constructor, to get a new
 * copy. The nested info object computes its hash once and caches it. It reports a batch size that
 * is fixed at int.MaxValue.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using Microsoft.Extensions.DependencyInjection;

namespace Bradenex.EntityFrameworkCore.Zen.Infrastructure.Internal;

public class ZenOptionsExtension : RelationalOptionsExtension
{
    private DbContextOptionsExtensionInfo? _info;

    public ZenOptionsExtension()
    {
    }

    protected ZenOptionsExtension([NotNull] ZenOptionsExtension copyFrom)
        : base(copyFrom)
    {
    }

    /// <summary>
    /// Created on first read and then reused for the life of this extension instance.
    /// </summary>
    public override DbContextOptionsExtensionInfo Info
        => _info ??= new ExtensionInfo(this);

    /// <summary>
    /// Returns a constant and ignores any value the base class may hold, so the hash and debug info
    /// below always see int.MaxValue.
    /// </summary>
    public override int? MinBatchSize => Int32.MaxValue;

    public override void ApplyServices(IServiceCollection services)
        => services.AddEntityFrameworkZen();

    protected override RelationalOptionsExtension Clone()
        => new ZenOptionsExtension(this);

    private sealed class ExtensionInfo : RelationalExtensionInfo
    {
        private int? _serviceProviderHash;

        public ExtensionInfo(IDbContextOptionsExtension extension)
            : base(extension)
        {
        }

        private new ZenOptionsExtension Extension => (ZenOptionsExtension)base.Extension;

        public override bool IsDatabaseProvider
            => true;

        public override int GetServiceProviderHashCode()
        {
            // Computed on the first call only; later calls return the cached value even if the
            // extension's state has changed since.
            if (_serviceProviderHash == null)
            {
                var hashCode = base.GetServiceProviderHashCode() * 397;

                // Example: with a base hash of h, the result is (h * 397) ^ 2147483647, because
                // int.MaxValue hashes to itself. The null fallback only applies if MinBatchSize is
                // null, which the shown override never returns.
                _serviceProviderHash = (hashCode ^ Extension.MinBatchSize?.GetHashCode()) ?? 0;
            }

            return _serviceProviderHash.Value;
        }

        public override void PopulateDebugInfo(IDictionary<string, string> debugInfo)
        {
            // It is always "2147483647" here.
            debugInfo["Zen:MinBatchSize"] = (Extension.MinBatchSize?.GetHashCode() ?? 0).ToString(CultureInfo.InvariantCulture);
        }
    }
}
