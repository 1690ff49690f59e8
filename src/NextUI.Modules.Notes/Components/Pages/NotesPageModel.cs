/*
 * Loads the current user's notes from a syncable store, hides deleted ones, and keeps a sorted
 * visible list that the page view and the agent actions both read. A single dialog moves between
 * view, add and edit modes, driven by the active note id and the editor title and content fields.
 * Each save, paste, update or delete writes to the store and then runs a full refresh, so every
 * lookup by id goes through the rebuilt visible list. Initialization subscribes to sync
 * completion, sync status and user state events and registers matching unsubscriptions on dispose;
 * these events trigger a reload or a re-render. Card view tracks which cards were expanded and
 * which one is active, and every refresh prunes that state.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components;
using NextUI.AI.Abstractions;
using NextUI.AI.Abstractions.Capabilities;
using NextUI.Blazor.Presentation;
using NextUI.Blazor.Services;
using NextUI.Core;
using NextUI.Core.Services;
using NextUI.Core.Sync;
using NextUI.Modules.Notes.Models;
using NextUI.Sync.Storage;

namespace NextUI.Modules.Notes.Components.Pages;

[SxAgentObject("Notes", Name = "notes", Description = "Live notes workspace object.")]
[SxAgentRoute("/notes", DisplayName = "Notes")]
public sealed class NotesPageModel : SxPageModel
{
    private readonly ISyncableDbContextAccessor _dbContexts;
    private readonly ISyncEngine _syncEngine;
    private readonly ISyncStatusService _syncStatus;
    private readonly ISxStatusBarService _statusBar;
    private readonly IClipboardService _clipboard;
    private readonly ICurrentUserProvider _currentUserProvider;
    private readonly NavigationManager _navigationManager;
    private readonly ISxNavigationService _navigation;
    private readonly INextUILocalizer _l;
    /// <summary>
    /// Stays null until a refresh finds a store for the current context, so the agent methods call
    /// RefreshNotesAsync first when it is null and give up if it stays null.
    /// </summary>
    private SyncableStore<NoteEntity>? _store;
    /// <summary>
    /// Null means the first refresh has not finished (IsLoading); afterwards it holds every stored
    /// note including deleted ones, while _visibleNotes holds the filtered and sorted subset.
    /// </summary>
    private IReadOnlyList<NoteEntity>? _notes;
    private List<NoteEntity> _visibleNotes = new List<NoteEntity>();
    private int _pendingCount;
    private bool _showNoteDialog;
    private NoteDialogMode _dialogMode;
    private NoteLayoutMode _layoutMode;
    /// <summary>
    /// Resolved against VisibleNotes through ActiveNote, so a note that drops out after a refresh
    /// makes ActiveNote null even though the id is still set.
    /// </summary>
    private string? _activeNoteId;
    private string? _activeCardNoteId;
    /// <summary>
    /// Ids of cards that were activated; these render full markdown instead of the truncated
    /// summary until the note is deleted or no longer visible.
    /// </summary>
    private readonly HashSet<string> _fullContentCardIds = new(StringComparer.Ordinal);
    /// <summary>
    /// Set when an add or edit dialog opens, and cleared by AcknowledgeFocusTitleRequest or a
    /// dialog reset, so the title focus is requested once per opening.
    /// </summary>
    private bool _focusTitleOnNextRender;
    /// <summary>
    /// Holds the normalized action joined with the URI it arrived on, so a repeat call for the same
    /// action and URI does nothing.
    /// </summary>
    private string? _handledRouteActionKey;
    private const int CardPreviewCharacterLimit = 520;

    [SxAgentState("Title in the note add/edit dialog.", Name = "editor-note-title", Domain = "notes")]
    public string EditorTitle { get; set; } = "";
    public NotesPageModel(
        ISyncableDbContextAccessor dbContexts,
        ISyncEngine syncEngine,
        ISyncStatusService syncStatus,
        ISxStatusBarService statusBar,
        IClipboardService clipboard,
        ICurrentUserProvider currentUserProvider,
        NavigationManager navigationManager,
        ISxNavigationService navigation,
        INextUILocalizer l)
    {
        _dbContexts = dbContexts;
        _syncEngine = syncEngine;
        _syncStatus = syncStatus;
        _statusBar = statusBar;
        _clipboard = clipboard;
        _currentUserProvider = currentUserProvider;
        _navigationManager = navigationManager;
        _navigation = navigation;
        _l = l;
    }

    [SxAgentState("Content/markdown body in the note add/edit dialog.", Name = "editor-note-content", Domain = "notes")]
    public string? EditorContent { get; set; }

    /// <summary>
    /// Ends after the first refresh even when there is no store, because that path assigns an empty
    /// array instead of leaving null.
    /// </summary>
    public bool IsLoading => _notes is null;

    public IReadOnlyList<NoteEntity> VisibleNotes => _visibleNotes;
    [SxAgentState("Number of currently visible notes.", Name = "note-count", Domain = "notes")]
    public int NoteCount => VisibleNotes.Count;

    public ICollection<NoteEntity> VirtualizedNotes => _visibleNotes;

    public int PendingCount => _pendingCount;
    
    public bool ShowNoteDialog => _showNoteDialog;

    public bool IsCardView => _layoutMode == NoteLayoutMode.Card;

    public bool IsListView => _layoutMode == NoteLayoutMode.List;
    
    public bool IsViewingNote => _dialogMode == NoteDialogMode.View;

    public bool IsDialogEditing => _dialogMode is NoteDialogMode.Add or NoteDialogMode.Edit;
    /// <summary>
    /// Either field counts: an empty title with content "x" can be saved, but whitespace in both
    /// cannot.
    /// </summary>
    public bool CanSaveNote => !string.IsNullOrWhiteSpace(EditorTitle) || !string.IsNullOrWhiteSpace(EditorContent);

    public bool FocusTitleOnNextRender => _focusTitleOnNextRender;
    /// <summary>
    /// The localized format receives the visible count first and the pending sync count second.
    /// </summary>
    public string PageSubtitle => _l["Notes.CountSummary", _visibleNotes.Count, _pendingCount];

    public NoteEntity? ActiveNote
        => string.IsNullOrWhiteSpace(_activeNoteId)
            ? null
            : VisibleNotes.FirstOrDefault(x => string.Equals(x.Id, _activeNoteId, StringComparison.Ordinal));
    private bool IsEditingNote => _dialogMode == NoteDialogMode.Edit;

    /// <summary>
    /// The refresh starts without being awaited, so the first render shows the loading state and
    /// later renders pick up the notes through NotifyChanged.
    /// </summary>
    protected override ValueTask OnInitializeAsync(SxPresentationModelContext context, CancellationToken cancellationToken)
    {
        // User-change notifications exist only when the provider also implements the notifier
        // interface; each subscription below is paired with an OnDispose unsubscription.
        if (_currentUserProvider is ICurrentUserStateNotifier userStateNotifier)
        {
            userStateNotifier.UserStateChanged += OnUserStateChanged;
            OnDispose(() => userStateNotifier.UserStateChanged -= OnUserStateChanged);
        }

        _syncEngine.SyncCompleted += OnSyncCompleted;
        OnDispose(() => _syncEngine.SyncCompleted -= OnSyncCompleted);
        _syncStatus.StateChanged += OnSyncStatusChanged;
        OnDispose(() => _syncStatus.StateChanged -= OnSyncStatusChanged);

        _ = RefreshNotesAsync();
        return ValueTask.CompletedTask;
    }

    /// <summary>
    /// Resolves the store again on every call because the current database context can change when
    /// the user changes.
    /// </summary>
    private async Task RefreshNotesAsync()
    {
        var context = await _dbContexts.GetCurrentAsync();
        _store = context?.GetStore<NoteEntity>();

        if (_store is null)
        {
            // With no context or store the page shows an empty, non-loading list and zero pending
            // items.
            _notes = Array.Empty<NoteEntity>();
            _visibleNotes = [];
            _pendingCount = 0;
            NotifyChanged();
            return;
        }

        _notes = await _store.QueryAsync();
        // Sorts by edit time descending, then by sync physical ticks descending, then by display
        // title ignoring case; two notes edited at the same tick fall back to the later sync
        // timestamp first.
        _visibleNotes = _notes
            .Where(n => !n.IsDeleted)
            .OrderByDescending(GetSortTicks)
            .ThenByDescending(n => n.SyncVersion.PhysicalTicksUtc)
            .ThenBy(n => GetDisplayTitle(n), StringComparer.CurrentCultureIgnoreCase)
            .ToList();
        // Runs after the new visible list is in place so that card state refers only to notes that
        // still exist.
        PruneCardActivationState();

        _pendingCount = await _store.GetPendingCountAsync();
        NotifyChanged();
    }
    [SxAgentAction("Switch the note list to card view.", Name = "set-card-view", Domain = "notes")]
    public void SetCardView()
    {
        _layoutMode = NoteLayoutMode.Card;
        NotifyChanged();
    }
    [SxAgentAction("Switch the note list to list view.", Name = "set-list-view", Domain = "notes")]
    public void SetListView()
    {
        _layoutMode = NoteLayoutMode.List;
        NotifyChanged();
    }

    /// <summary>
    /// Changes whenever the layout or the UI culture changes, for example "Card:" followed by the
    /// culture name.
    /// </summary>
    public string GetNavSlotKey()
    {
        return $"{_layoutMode}:{_l.CultureName}";
    }

    /// <summary>
    /// Whitespace or null clears the handled key, so the same action can run again later; otherwise
    /// " Paste " becomes "paste" and is keyed with the current URI to avoid running it twice.
    /// </summary>
    public async Task HandleRouteActionAsync(string? action)
    {
        var normalizedAction = NormalizeRouteAction(action);
        if (normalizedAction is null)
        {
            _handledRouteActionKey = null;
            return;
        }

        var actionKey = $"{normalizedAction}:{_navigationManager.Uri}";
        if (string.Equals(_handledRouteActionKey, actionKey, StringComparison.Ordinal))
            return;

        _handledRouteActionKey = actionKey;

        switch (normalizedAction)
        {
            // Add leaves the route unchanged; the stored key stops the dialog from reopening on
            // later calls with the same URI.
            case "add":
                OpenAddDialog();
                break;
            case "paste":
                await HandlePasteNoteAsync();
                await ClearRouteActionAsync();
                break;
            // Paste and unknown actions replace the history entry with the plain notes route, so
            // going back does not repeat the action.
            default:
                await ClearRouteActionAsync();
                break;
        }

        NotifyChanged();
    }

    private Task ClearRouteActionAsync()
        => _navigation.NavigateToAsync("/notes", new SxNavigateOptions { Replace = true });

    private static string? NormalizeRouteAction(string? action)
        => string.IsNullOrWhiteSpace(action)
            ? null
            : action.Trim().ToLowerInvariant();

    /// <summary>
    /// Clears any previously viewed note so that a later save creates a new note instead of editing
    /// the old one.
    /// </summary>
    private void OpenAddDialog()
    {
        _dialogMode = NoteDialogMode.Add;
        _activeNoteId = null;
        EditorTitle = "";
        EditorContent = null;
        _focusTitleOnNextRender = true;
        _showNoteDialog = true;
        NotifyChanged();
    }

    [SxAgentAction("Open the new-note dialog.", Name = "open-add-dialog", Domain = "notes")]
    public Task OpenAddDialogAsync()
    {
        OpenAddDialog();
        return Task.CompletedTask;
    }

    [SxAgentAction("Create a new note from the clipboard contents.", Name = "paste-note", Domain = "notes")]
    public async Task HandlePasteNoteAsync()
    {
        var content = await _clipboard.GetTextAsync();
        if (string.IsNullOrWhiteSpace(content))
        {
            _statusBar.ShowInfo(_l["Notes.PasteEmpty"], _l["Notes.PasteNote"], null, 2600);
            return;
        }

        var noteId = await SaveNoteAsync(string.Empty, content, fromEditor: false);
        await RefreshNotesAsync();
        var createdNote = VisibleNotes.FirstOrDefault(x => string.Equals(x.Id, noteId, StringComparison.Ordinal));

        _statusBar.ShowSuccess(
            _l["Notes.PasteCreated"],
            _l["Notes.PasteNote"],
            createdNote is null ? null : GetDisplayTitle(createdNote),
            2600);
    }

    /// <summary>
    /// Ids not found among the visible notes, such as deleted or unknown ones, are ignored. The
    /// editor fields are reloaded from the stored note, dropping any unsaved edits.
    /// </summary>
    public void OpenViewDialog(string noteId)
    {
        var note = VisibleNotes.FirstOrDefault(x => string.Equals(x.Id, noteId, StringComparison.Ordinal));
        if (note is null)
            return;

        _dialogMode = NoteDialogMode.View;
        _activeNoteId = note.Id;
        EditorTitle = note.Title;
        EditorContent = note.Content;
        _focusTitleOnNextRender = false;
        _showNoteDialog = true;
        NotifyChanged();
    }

    [SxAgentAction("Open the note edit dialog by id.", Name = "open-edit-note", Domain = "notes")]
    public void OpenEditDialog(string noteId)
    {
        var note = VisibleNotes.FirstOrDefault(x => string.Equals(x.Id, noteId, StringComparison.Ordinal));
        if (note is null)
            return;

        _dialogMode = NoteDialogMode.Edit;
        _activeNoteId = note.Id;
        EditorTitle = note.Title;
        EditorContent = note.Content;
        _focusTitleOnNextRender = true;
        _showNoteDialog = true;
        NotifyChanged();
    }

    /// <summary>
    /// Reuses the edit path, so the editor is reloaded from the stored note rather than keeping the
    /// current field values.
    /// </summary>
    public void SwitchToEditMode()
    {
        if (ActiveNote is null)
            return;

        OpenEditDialog(ActiveNote.Id);
    }
    
    /// <summary>
    /// Hiding the dialog resets mode, active id and editor fields, so the next opening starts
    /// clean.
    /// </summary>
    public Task HandleNoteDialogVisibleChanged(bool visible)
    {
        _showNoteDialog = visible;
        if (!visible)
            ResetNoteDialogState();
        NotifyChanged();
        return Task.CompletedTask;
    }

    private void CloseNoteDialog()
    {
        _showNoteDialog = false;
        ResetNoteDialogState();
        NotifyChanged();
    }

    private void ResetNoteDialogState()
    {
        _dialogMode = NoteDialogMode.None;
        _activeNoteId = null;
        EditorTitle = "";
        EditorContent = null;
        _focusTitleOnNextRender = false;
    }
    
    /// <summary>
    /// In edit mode with a known note this returns to view mode and discards the editor changes; in
    /// add, view or none mode it closes the dialog.
    /// </summary>
    public void HandleDialogSecondaryAction()
    {
        if (IsEditingNote && ActiveNote is not null)
        {
            OpenViewDialog(ActiveNote.Id);
            return;
        }

        CloseNoteDialog();
    }
    
    /// <summary>
    /// The refresh must come before OpenViewDialog, because that method looks up the id in
    /// VisibleNotes and a new note would not be found there yet.
    /// </summary>
    public async Task SaveEditorNoteAsync()
    {
        if (_store is null || !CanSaveNote)
            return;

        var noteId = await SaveNoteAsync(EditorTitle, EditorContent, fromEditor: true);
        await RefreshNotesAsync();
        OpenViewDialog(noteId);
    }

    [SxAgentAction("Create a new note (content required, title optional). Returns the new note's id so the agent can reference it (e.g. to update or delete it without a separate lookup).", Name = "create-note", Domain = "notes")]
    public async Task<string?> CreateNoteAsync(string content, string? title = null)
    {
        if (_store == null) await RefreshNotesAsync();
        if (_store == null) return null;
        var now = DateTime.UtcNow.Ticks;
        var note = new NoteEntity
        {
            Title = NormalizeTitle(title),
            Content = NormalizeContent(content),
            CreatedAtTicks = now,
            UpdatedAtTicks = now
        };
        await _store.SaveAsync(note);
        await RefreshNotesAsync();
        var created = VisibleNotes.FirstOrDefault(x => string.Equals(x.Id, note.Id, StringComparison.Ordinal));
        _statusBar.ShowSuccess(
            _l["Notes.PasteCreated"],
            _l["Notes.PageTitle"],
            created is null ? null : GetDisplayTitle(created),
            2600);
        return note.Id;
    }

    [SxAgentAction("List all notes (id + title).", Name = "list-notes", Domain = "notes", ReadOnly = true)]
    public async Task<IReadOnlyList<NoteSummary>> ListNotesAsync()
    {
        if (_store == null) await RefreshNotesAsync();
        return VisibleNotes.Select(n => new NoteSummary(n.Id, GetDisplayTitle(n))).ToList();
    }

    [SxAgentAction("Read a single note's title and body by id.", Name = "get-note", Domain = "notes", ReadOnly = true)]
    public async Task<NoteDetail?> GetNoteAsync(string id)
    {
        if (string.IsNullOrWhiteSpace(id)) return null;
        if (_store == null) await RefreshNotesAsync();
        var n = VisibleNotes.FirstOrDefault(x => string.Equals(x.Id, id, StringComparison.Ordinal));
        return n == null ? null : new NoteDetail(n.Id, GetDisplayTitle(n), NormalizeContent(n.Content));
    }

    public sealed record NoteDetail(string Id, string Title, string? Content);

    [SxAgentAction("Search notes by keyword (title or body, case-insensitive).", Name = "search-notes", Domain = "notes", ReadOnly = true)]
    public async Task<IReadOnlyList<NoteSummary>> SearchNotesAsync(string query)
    {
        if (_store == null) await RefreshNotesAsync();
        if (string.IsNullOrWhiteSpace(query)) return Array.Empty<NoteSummary>();
        return VisibleNotes
            .Where(n => (n.Title?.Contains(query, StringComparison.CurrentCultureIgnoreCase) ?? false)
                     || (n.Content?.Contains(query, StringComparison.CurrentCultureIgnoreCase) ?? false))
            .Select(n => new NoteSummary(n.Id, GetDisplayTitle(n)))
            .ToList();
    }

    [SxAgentAction("Update an existing note's content by id (content required, title optional).", Name = "update-note", Domain = "notes")]
    public async Task<bool> UpdateNoteAsync(string id, string content, string? title = null)
    {
        if (string.IsNullOrWhiteSpace(id)) return false;
        if (_store == null) await RefreshNotesAsync();
        if (_store == null) return false;
        var note = await _store.GetAsync(id);
        if (note == null) return false;
        var now = DateTime.UtcNow.Ticks;
        note.Title = NormalizeTitle(title);
        note.Content = NormalizeContent(content);
        note.UpdatedAtTicks = now;
        await _store.SaveAsync(note);
        await RefreshNotesAsync();
        return true;
    }

    public sealed record NoteSummary(string Id, string Title);

    /// <summary>
    /// Throws instead of returning an id when no store is loaded; SaveEditorNoteAsync checks for
    /// this before calling.
    /// </summary>
    private async Task<string> SaveNoteAsync(string? title, string? content, bool fromEditor)
    {
        if (_store is null)
            throw new InvalidOperationException("Notes store is not ready.");

        // Only the editor of an edit-mode dialog with an active id updates a stored note; every
        // other call, including paste while that dialog is open, creates a new note.
        if (fromEditor && IsEditingNote && !string.IsNullOrWhiteSpace(_activeNoteId))
        {
            var existing = await _store.GetAsync(_activeNoteId);
            if (existing is null)
                throw new InvalidOperationException("Active note could not be found.");

            var now = DateTime.UtcNow.Ticks;
            existing.Title = NormalizeTitle(title);
            existing.Content = NormalizeContent(content);
            // Fills in a creation time for older notes that lack one, taking it from the edit time
            // or the sync timestamp.
            existing.CreatedAtTicks = GetCreatedAtTicks(existing);
            existing.UpdatedAtTicks = now;
            await _store.SaveAsync(existing);
            return existing.Id;
        }

        var timestamp = DateTime.UtcNow.Ticks;
        var note = new NoteEntity
        {
            Title = NormalizeTitle(title),
            Content = NormalizeContent(content),
            CreatedAtTicks = timestamp,
            UpdatedAtTicks = timestamp
        };
        await _store.SaveAsync(note);
        return note.Id;
    }

    [SxAgentAction("Delete a note by id.", Name = "delete-note", Domain = "notes", Risk = NextUIToolRiskLevel.High)]
    public async Task DeleteNoteAsync(string id)
    {
        if (_store is null) return;
        await _store.DeleteAsync(id);
        _fullContentCardIds.Remove(id);
        if (string.Equals(_activeCardNoteId, id, StringComparison.Ordinal))
            _activeCardNoteId = null;
        await RefreshNotesAsync();
    }

    public void AcknowledgeFocusTitleRequest()
    {
        _focusTitleOnNextRender = false;
    }

    /// <summary>
    /// The event delegate is synchronous, so the async status message and reload run without being
    /// awaited.
    /// </summary>
    private void OnSyncCompleted(SyncResult result)
    {
        _ = OnSyncCompletedAsync(result);
    }

    private async Task OnSyncCompletedAsync(SyncResult result)
    {
        ShowSyncResultInStatusBar(result);
        await RefreshNotesAsync();
    }

    private void OnUserStateChanged()
    {
        _ = RefreshNotesAsync();
    }

    /// <summary>
    /// Only re-renders so the sync indicators update; the notes are not reloaded.
    /// </summary>
    private void OnSyncStatusChanged()
    {
        NotifyChanged();
    }

    /// <summary>
    /// View mode and the None mode both show the active note's display title, or the page title
    /// when no note is active.
    /// </summary>
    public string GetDialogTitle() => _dialogMode switch
    {
        NoteDialogMode.Add => _l["Notes.Dialog.AddTitle"],
        NoteDialogMode.Edit => _l["Notes.Dialog.EditTitle"],
        _ when ActiveNote is not null => GetDisplayTitle(ActiveNote),
        _ => _l["Notes.PageTitle"]
    };

    public string GetDialogSecondaryActionText() => _dialogMode switch
    {
        NoteDialogMode.Add => _l["Notes.Dialog.Cancel"],
        NoteDialogMode.Edit => _l["Notes.Dialog.Back"],
        _ => _l["Notes.Dialog.Close"]
    };

    public string GetEditorPrimaryActionText()
        => IsEditingNote
            ? _l["Notes.Dialog.Save"]
            : _l["Notes.Dialog.Add"];

    public string GetDialogMarkdown()
    {
        return NormalizeContent(ActiveNote?.Content) ?? string.Empty;
    }

    /// <summary>
    /// Uses the culture's short date and time pattern; a UTC DateTime, such as the one from
    /// GetEditedAt, is converted to the machine's local time first.
    /// </summary>
    public string FormatTimestamp(DateTime timestamp)
        => timestamp.ToLocalTime().ToString("g", CultureInfo.CurrentCulture);

    private void ShowSyncResultInStatusBar(SyncResult result)
    {
        // A successful sync that pushed and pulled nothing shows no message; otherwise the counts
        // and the sync time are shown in a dismissible success message.
        if (result.Success)
        {
            if (result.PushedCount <= 0 && result.PulledCount <= 0)
            {
                return;
            }

            _statusBar.Show(new()
            {
                Title = _l["Notes.PageTitle"],
                Message = _l["Notes.SyncResult.Success", result.PushedCount, result.PulledCount, FormatTimestamp(result.Timestamp.UtcDateTime)],
                Intent = NextUI.Blazor.Components.MessageIntent.Success,
                Dismissible = true,
                Lifetime = SxStatusBarLifetime.Persistent,
                AutoHideMilliseconds = 4800
            });
            return;
        }

        // A failure with a blank error message falls back to the localized default text.
        _statusBar.ShowError(
            string.IsNullOrWhiteSpace(result.ErrorMessage)
                ? _l["Notes.Blocked.Default"]
                : result.ErrorMessage,
            _l["Notes.PageTitle"],
            dismissible: true);
    }

    /// <summary>
    /// Tries the trimmed stored title first, then a title derived from the first non-blank content
    /// line, then the localized untitled text.
    /// </summary>
    public string GetDisplayTitle(NoteEntity note)
    {
        if (!string.IsNullOrWhiteSpace(NormalizeTitle(note.Title)))
            return NormalizeTitle(note.Title);

        var derivedTitle = DeriveTitleFromContent(note.Content);
        if (!string.IsNullOrWhiteSpace(derivedTitle))
            return derivedTitle;

        return _l["Notes.Untitled"];
    }

    public string GetCardMarkdown(NoteEntity note)
        => NormalizeContent(note.Content) ?? string.Empty;

    /// <summary>
    /// Content of 600 characters becomes its first 520 characters with trailing whitespace trimmed,
    /// followed by "..."; content of 520 characters or fewer is returned unchanged.
    /// </summary>
    public string GetCardSummary(NoteEntity note)
    {
        var markdown = NormalizeContent(note.Content) ?? string.Empty;
        return markdown.Length <= CardPreviewCharacterLimit
            ? markdown
            : markdown[..CardPreviewCharacterLimit].TrimEnd() + "...";
    }

    /// <summary>
    /// Activating another card moves only the active marker; earlier cards stay expanded.
    /// </summary>
    public void ActivateCard(string noteId)
    {
        _activeCardNoteId = noteId;
        _fullContentCardIds.Add(noteId);
        NotifyChanged();
    }

    public bool ShouldRenderFullCardContent(NoteEntity note)
        => _fullContentCardIds.Contains(note.Id);

    /// <summary>
    /// An activated card that is also the active one gets "notes-card notes-card--full-content
    /// is-active".
    /// </summary>
    public string GetCardClass(NoteEntity note)
    {
        var classes = new List<string>
        {
            "notes-card"
        };

        classes.Add(ShouldRenderFullCardContent(note) ? "notes-card--full-content" : "notes-card--preview-content");
        if (string.Equals(_activeCardNoteId, note.Id, StringComparison.Ordinal))
            classes.Add("is-active");

        return string.Join(" ", classes);
    }

    private void PruneCardActivationState()
    {
        // Ids are compared ordinally, matching how _fullContentCardIds and the lookups elsewhere
        // compare them.
        var visibleIds = _visibleNotes.Select(note => note.Id).ToHashSet(StringComparer.Ordinal);
        _fullContentCardIds.RemoveWhere(id => !visibleIds.Contains(id));
        if (!string.IsNullOrWhiteSpace(_activeCardNoteId) && !visibleIds.Contains(_activeCardNoteId))
            _activeCardNoteId = null;
    }

    private static long GetSortTicks(NoteEntity note)
        => GetEditedAtTicks(note);

    public DateTime GetEditedAt(NoteEntity note)
        => new(GetEditedAtTicks(note), DateTimeKind.Utc);

    /// <summary>
    /// An UpdatedAtTicks of zero or less falls back to the sync version's physical ticks, so older
    /// notes still sort and display by an edit time.
    /// </summary>
    private static long GetEditedAtTicks(NoteEntity note)
        => note.UpdatedAtTicks <= 0 ? note.SyncVersion.PhysicalTicksUtc : note.UpdatedAtTicks;

    /// <summary>
    /// Prefers a positive stored creation time, and otherwise falls back to the edit time chain.
    /// </summary>
    private static long GetCreatedAtTicks(NoteEntity note)
    {
        if (note.CreatedAtTicks > 0)
            return note.CreatedAtTicks;

        var updatedAtTicks = GetEditedAtTicks(note);
        return updatedAtTicks <= 0 ? note.SyncVersion.PhysicalTicksUtc : updatedAtTicks;
    }

    private static string NormalizeTitle(string? title)
        => string.IsNullOrWhiteSpace(title) ? string.Empty : title.Trim();

    /// <summary>
    /// Whitespace-only content becomes null, which the card and dialog getters turn into an empty
    /// string.
    /// </summary>
    private static string? NormalizeContent(string? content)
        => string.IsNullOrWhiteSpace(content) ? null : content.Trim();

    /// <summary>
    /// Keeps only the visible text of a markdown link.
    /// </summary>
    private static readonly Regex MarkdownLinkRegex = new(@"\[([^\]]+)\]\([^)]+\)", RegexOptions.Compiled);
    /// <summary>
    /// Removes one leading heading, quote, bullet, numbered-list or checkbox marker, allowing up to
    /// three spaces of indentation before it.
    /// </summary>
    private static readonly Regex MarkdownPrefixRegex = new(@"^\s{0,3}(?:#{1,6}\s+|>\s+|[-*+]\s+|\d+\.\s+|\[\s?[xX ]\]\s+)", RegexOptions.Compiled);
    /// <summary>
    /// Removes runs of emphasis, code and strike characters anywhere in the line.
    /// </summary>
    private static readonly Regex MarkdownDecorationRegex = new(@"[*_`~]+", RegexOptions.Compiled);

    /// <summary>
    /// "\n  ## My *plan* [doc](x)\nmore" picks "## My *plan* [doc](x)", which becomes "## My *plan*
    /// doc", then "My *plan* doc", then "My plan doc"; lines over 72 characters are cut to 72 with
    /// "..." added.
    /// </summary>
    private static string DeriveTitleFromContent(string? content)
    {
        if (string.IsNullOrWhiteSpace(content))
            return string.Empty;

        var firstLine = content
            .Replace("\r\n", "\n", StringComparison.Ordinal)
            .Split('\n')
            .Select(line => line.Trim())
            .FirstOrDefault(line => !string.IsNullOrWhiteSpace(line));

        if (string.IsNullOrWhiteSpace(firstLine))
            return string.Empty;

        var normalized = MarkdownLinkRegex.Replace(firstLine, "$1");
        normalized = MarkdownPrefixRegex.Replace(normalized, string.Empty);
        normalized = MarkdownDecorationRegex.Replace(normalized, string.Empty);
        normalized = normalized.Trim();

        return normalized.Length <= 72
            ? normalized
            : normalized[..72].TrimEnd() + "...";
    }

    /// <summary>
    /// InSync gets the unknown class here, but ShouldShowSyncIndicator hides the indicator for that
    /// state.
    /// </summary>
    public string GetSyncStateIndicatorClass(SyncState state)
        => state switch
        {
            SyncState.NeverSynced => "sync-state-indicator is-never-synced",
            SyncState.Pending => "sync-state-indicator is-pending",
            _ => "sync-state-indicator is-unknown"
        };

    public string GetSyncStateIcon(SyncState state)
        => state switch
        {
            SyncState.NeverSynced => "rotate",
            SyncState.Pending => "arrows-rotate",
            SyncState.InSync => "circle-check",
            _ => "circle-info"
        };

    public NextUI.Blazor.Components.IconStyle GetSyncStateIconStyle(SyncState state)
        => state switch
        {
            SyncState.NeverSynced => NextUI.Blazor.Components.IconStyle.Duotone,
            SyncState.Pending => NextUI.Blazor.Components.IconStyle.Duotone,
            _ => NextUI.Blazor.Components.IconStyle.Regular
        };

    /// <summary>
    /// Only never-synced and pending states get a color; null leaves the icon's default color.
    /// </summary>
    public string? GetSyncStateIconColor(SyncState state)
        => state is SyncState.NeverSynced or SyncState.Pending
            ? "var(--sx-colorPaletteRedForeground1, #d13438)"
            : null;

    public bool ShouldShowSyncIndicator(SyncState state)
        => state is not SyncState.InSync;

    public string GetSyncStateText(SyncState state)
        => state switch
        {
            SyncState.NeverSynced => _l["Notes.State.NeverSynced"],
            SyncState.Pending => _l["Notes.State.Pending"],
            SyncState.InSync => _l["Notes.State.Synced"],
            _ => _l["Notes.State.Unknown"]
        };

    /// <summary>
    /// Each layout hands the virtualized list a fixed item size.
    /// </summary>
    public float GetListVirtualItemSize()
        => 84f;

    public float GetCardVirtualItemSize()
        => 232f;

    /// <summary>
    /// None is the default, so a new model starts with no dialog mode.
    /// </summary>
    private enum NoteDialogMode
    {
        None,
        View,
        Add,
        Edit
    }

    /// <summary>
    /// Card is the first member, so a new model starts in card view.
    /// </summary>
    private enum NoteLayoutMode
    {
        Card,
        List
    }
}
