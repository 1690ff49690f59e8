/*
 * Supplies the Notes tile to the discovery surface, but only when NoteEntity appears among the
 * injected sync registrations; otherwise GetTiles returns an empty list.
 */
using NextUI.Core;
using NextUI.Core.Discovery;
using NextUI.Modules.Notes.Models;
using NextUI.Sync;

namespace NextUI.Modules.Notes.Discovery;

public sealed class NotesDiscoveryAppTileProvider(
    INextUILocalizer localizer,
    IEnumerable<SyncableEntityRegistration> syncableEntities) : IDiscoveryAppTileProvider
{
    /// <summary>
    /// The registrations are copied to an array once, so each GetTiles call scans a fixed array
    /// rather than enumerating the injected sequence again.
    /// </summary>
    private readonly IReadOnlyList<SyncableEntityRegistration> _syncableEntities = syncableEntities.ToArray();

    public int Order => 0;

    public IReadOnlyList<DiscoveryTile> GetTiles()
    {
        var isRegistered = _syncableEntities.Any(registration => registration.EntityType == typeof(NoteEntity));
        if (!isRegistered)
        {
            return Array.Empty<DiscoveryTile>();
        }

        // The title is looked up through the localizer on every call.
        return
        [
            new DiscoveryTile(
                Route: "/notes",
                IconName: "note",
                DefaultTitle: localizer["Notes.PageTitle"],
                RequiredRole: "notes"),
        ];
    }
}
