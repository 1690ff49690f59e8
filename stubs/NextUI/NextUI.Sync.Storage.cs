// Stand-in for the NextUI framework: the local store of syncable entities, kept in memory.
using System.Reflection;
using NextUI.Core.Sync;

namespace NextUI.Sync.Storage;

public readonly record struct SyncVersion(long PhysicalTicksUtc);

public abstract class SyncableEntity
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public bool IsDeleted { get; set; }
    public SyncVersion SyncVersion { get; set; }
}

public interface ISyncableDbContextAccessor
{
    Task<SyncableDbContext?> GetCurrentAsync();
}

/// <summary>The one local context of the process, with a store for each registered entity type.</summary>
public sealed class SyncableDbContext : ISyncableDbContextAccessor
{
    private readonly Dictionary<Type, ISyncableStore> _stores = [];

    public SyncableDbContext(IEnumerable<SyncableEntityRegistration> registrations)
    {
        foreach (var registration in registrations)
        {
            var store = (ISyncableStore)Activator.CreateInstance(typeof(SyncableStore<>).MakeGenericType(registration.EntityType), registration.Name)!;
            store.Changed += () => Changed?.Invoke();
            _stores[registration.EntityType] = store;
        }
    }

    /// <summary>Raised after each save and delete.</summary>
    internal event Action? Changed;

    internal IEnumerable<ISyncableStore> Stores => _stores.Values;

    public Task<SyncableDbContext?> GetCurrentAsync() => Task.FromResult<SyncableDbContext?>(this);

    public SyncableStore<T>? GetStore<T>() where T : SyncableEntity, new()
        => _stores.GetValueOrDefault(typeof(T)) as SyncableStore<T>;
}

internal interface ISyncableStore
{
    string Name { get; }
    int PendingCount { get; }
    event Action? Changed;

    /// <summary>Pushes the pending entities to the server's records, then takes back the newer ones.</summary>
    (int Pushed, int Pulled) Sync(Dictionary<string, Dictionary<string, object?>> records);
}

public sealed class SyncableStore<T>(string name) : ISyncableStore where T : SyncableEntity, new()
{
    private const string DeletedKey = "isDeleted", VersionKey = "version";

    // Only [Syncable] properties travel to the server.
    private static readonly (string Name, PropertyInfo Property)[] SyncedProperties = typeof(T).GetProperties()
        .Where(property => property.GetCustomAttribute<SyncableAttribute>() is not null)
        .Select(property => (property.GetCustomAttribute<SyncableAttribute>()!.Name, property))
        .ToArray();

    private readonly Dictionary<string, T> _entities = [];
    private readonly HashSet<string> _pending = [];

    public string Name => name;

    public int PendingCount { get { lock (_entities) return _pending.Count; } }

    public event Action? Changed;

    /// <summary>All entities, the deleted ones too.</summary>
    public Task<IReadOnlyList<T>> QueryAsync()
    {
        lock (_entities)
            return Task.FromResult<IReadOnlyList<T>>([.. _entities.Values]);
    }

    public Task<T?> GetAsync(string id)
    {
        lock (_entities)
            return Task.FromResult(_entities.GetValueOrDefault(id));
    }

    public Task SaveAsync(T entity)
    {
        lock (_entities)
        {
            _entities[entity.Id] = entity;
            MarkPending(entity);
        }
        Changed?.Invoke();
        return Task.CompletedTask;
    }

    /// <summary>Keeps the entity, marked deleted and pending, so that the delete syncs.</summary>
    public Task DeleteAsync(string id)
    {
        lock (_entities)
        {
            if (!_entities.TryGetValue(id, out var entity))
                return Task.CompletedTask;
            entity.IsDeleted = true;
            MarkPending(entity);
        }
        Changed?.Invoke();
        return Task.CompletedTask;
    }

    public Task<int> GetPendingCountAsync() => Task.FromResult(PendingCount);

    private void MarkPending(T entity)
    {
        entity.SyncVersion = new SyncVersion(DateTime.UtcNow.Ticks);
        _pending.Add(entity.Id);
    }

    public (int Pushed, int Pulled) Sync(Dictionary<string, Dictionary<string, object?>> records)
    {
        lock (_entities)
        {
            var pushed = _pending.Count;
            foreach (var id in _pending)
            {
                var entity = _entities[id];
                var record = SyncedProperties.ToDictionary(p => p.Name, p => p.Property.GetValue(entity));
                record[DeletedKey] = entity.IsDeleted;
                record[VersionKey] = entity.SyncVersion.PhysicalTicksUtc;
                records[id] = record;
            }
            _pending.Clear();

            var pulled = 0;
            foreach (var (id, record) in records)
            {
                var version = (long)record[VersionKey]!;
                if (_entities.TryGetValue(id, out var local) && local.SyncVersion.PhysicalTicksUtc >= version)
                    continue;

                var entity = local ?? new T { Id = id };
                foreach (var (recordName, property) in SyncedProperties)
                    property.SetValue(entity, record[recordName]);
                entity.IsDeleted = (bool)record[DeletedKey]!;
                entity.SyncVersion = new SyncVersion(version);
                _entities[id] = entity;
                pulled++;
            }
            return (pushed, pulled);
        }
    }
}
