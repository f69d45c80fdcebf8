using Bradenex.EntityFrameworkCore.Zen.Scaffolding.Internal;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore.Scaffolding;
using Microsoft.Extensions.DependencyInjection;

[assembly: DesignTimeProviderServices("Bradenex.EntityFrameworkCore.Zen.Design.Internal.ZenDesignTimeServices")]

namespace Bradenex.EntityFrameworkCore.Zen.Design.Internal;

/// <summary>
/// The services that the dotnet ef tools use with Zen: the provider's own, the reverse
/// engineering of a database and the UseZen call of a scaffolded context.
/// </summary>
public class ZenDesignTimeServices : IDesignTimeServices
{
    public virtual void ConfigureDesignTimeServices(IServiceCollection serviceCollection)
    {
        serviceCollection.AddEntityFrameworkZen();

        new EntityFrameworkRelationalDesignServicesBuilder(serviceCollection)
            .TryAdd<IDatabaseModelFactory, ZenDatabaseModelFactory>()
            .TryAdd<IProviderConfigurationCodeGenerator, ZenCodeGenerator>()
            .TryAddCoreServices();
    }
}
