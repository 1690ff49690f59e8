// Stand-in for the NextUI framework: the sync attributes, engine and status contracts.
namespace NextUI.Core.Sync;

/// <summary>Names an entity type or a property on the sync server.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
public sealed class SyncableAttribute(string name) : Attribute
{
    public string Name => name;
    public SyncStrategy Strategy { get; set; }
}

public enum SyncStrategy
{
    Bidirectional
}

public sealed record SyncResult(bool Success, int PushedCount, int PulledCount, DateTimeOffset Timestamp, string? ErrorMessage = null);

public interface ISyncEngine
{
    event Action<SyncResult>? SyncCompleted;

    Task<SyncResult> SyncAsync();
}

public enum SyncState
{
    NeverSynced,
    Pending,
    InSync
}

public interface ISyncStatusService
{
    event Action? StateChanged;

    SyncState State { get; }
}
