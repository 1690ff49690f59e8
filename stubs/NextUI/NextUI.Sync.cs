// Stand-in for the NextUI framework: entity registration and a sync engine whose server lives in memory.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using NextUI.Core.Sync;
using NextUI.Sync.Storage;

namespace NextUI.Sync;

public sealed record SyncableEntityRegistration(Type EntityType, string Name);

public static class SyncServiceCollectionExtensions
{
    public static IServiceCollection AddSyncableEntity<T>(this IServiceCollection services) where T : SyncableEntity, new()
    {
        if (!services.Any(d => d.ImplementationInstance is SyncableEntityRegistration r && r.EntityType == typeof(T)))
            services.AddSingleton(new SyncableEntityRegistration(typeof(T), typeof(T).GetCustomAttribute<SyncableAttribute>()!.Name));
        return services;
    }
}

/// <summary>
/// Syncs every store of the local context with a sync server that is kept in memory, as records
/// keyed by the [Syncable] names: entity name, then id, then property name.
/// </summary>
public sealed class LocalSyncEngine : ISyncEngine, ISyncStatusService
{
    private readonly SyncableDbContext _context;
    private readonly Dictionary<string, Dictionary<string, Dictionary<string, object?>>> _server = [];
    private bool _synced;

    public LocalSyncEngine(SyncableDbContext context)
    {
        _context = context;
        _context.Changed += () => StateChanged?.Invoke();
    }

    public event Action<SyncResult>? SyncCompleted;
    public event Action? StateChanged;

    public SyncState State
        => !_synced ? SyncState.NeverSynced
            : _context.Stores.Any(store => store.PendingCount > 0) ? SyncState.Pending
            : SyncState.InSync;

    public Task<SyncResult> SyncAsync()
    {
        int pushed = 0, pulled = 0;
        lock (_server)
        {
            foreach (var store in _context.Stores)
            {
                if (!_server.TryGetValue(store.Name, out var records))
                    _server[store.Name] = records = [];
                var (storePushed, storePulled) = store.Sync(records);
                pushed += storePushed;
                pulled += storePulled;
            }
            _synced = true;
        }

        var result = new SyncResult(true, pushed, pulled, DateTimeOffset.UtcNow);
        StateChanged?.Invoke();
        SyncCompleted?.Invoke(result);
        return Task.FromResult(result);
    }
}
