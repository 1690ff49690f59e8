using NextUI.Core.Sync;
using NextUI.Sync.Storage;

namespace NextUI.Modules.Notes.Models;

/// <summary>
/// Bidirectional: changes sync from client to server and from server to client.
/// </summary>
[Syncable("notes", Strategy = SyncStrategy.Bidirectional)]
public class NoteEntity : SyncableEntity
{
    [Syncable("content")]
    public string? Content { get; set; }

    /// <summary>
    /// CSS class that determines the note's background color (e.g. "bg-yellow-200").
    /// </summary>
    [Syncable("color")]
    public string? Color { get; set; }

    /// <summary>UTC ticks recorded at the time of creation.</summary>
    [Syncable("createdAtTicks")]
    public long CreatedAtTicks { get; set; } = DateTime.UtcNow.Ticks;

    /// <summary>
    /// UTC ticks of the last change.
    /// </summary>
    [Syncable("updatedAtTicks")]
    public long UpdatedAtTicks { get; set; } = DateTime.UtcNow.Ticks;

    /// <summary>
    /// Starts as an empty string rather than null when no title is set.
    /// </summary>
    [Syncable("title")]
    public string Title { get; set; } = string.Empty;
}
