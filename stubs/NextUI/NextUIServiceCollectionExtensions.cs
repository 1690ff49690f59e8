// Stand-in for the NextUI framework: the registration of its services and of routable assemblies.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using NextUI.Blazor.Services;
using NextUI.Core;
using NextUI.Core.Localization;
using NextUI.Core.Services;
using NextUI.Core.Sync;
using NextUI.Sync;
using NextUI.Sync.Storage;

namespace Microsoft.Extensions.DependencyInjection;

/// <summary>The assemblies whose @page components the host's router finds.</summary>
public sealed class NextUIRouteAssemblies : HashSet<Assembly>;

public static class NextUIServiceCollectionExtensions
{
    public static IServiceCollection AddNextUIRouteAssembly(this IServiceCollection services, Assembly assembly)
    {
        services.TryAddSingleton(new NextUIRouteAssemblies());
        ((NextUIRouteAssemblies)services.First(d => d.ServiceType == typeof(NextUIRouteAssemblies)).ImplementationInstance!).Add(assembly);
        return services;
    }

    public static IServiceCollection AddNextUI(this IServiceCollection services)
    {
        // One local store, engine and status per process.
        services.AddSingleton<SyncableDbContext>();
        services.AddSingleton<ISyncableDbContextAccessor>(sp => sp.GetRequiredService<SyncableDbContext>());
        services.AddSingleton<LocalSyncEngine>();
        services.AddSingleton<ISyncEngine>(sp => sp.GetRequiredService<LocalSyncEngine>());
        services.AddSingleton<ISyncStatusService>(sp => sp.GetRequiredService<LocalSyncEngine>());
        services.AddSingleton<INextUILocalizer, NextUILocalizer>();
        // One of each per circuit.
        services.AddScoped<ISxStatusBarService, SxStatusBarService>();
        services.AddScoped<ISxNavigationService, SxNavigationService>();
        services.AddScoped<IClipboardService, ClipboardService>();
        services.AddScoped<ICurrentUserProvider, LocalUserProvider>();
        return services;
    }
}
