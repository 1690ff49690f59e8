/*
 * Drives NotesPageModel through a TestHost and checks the results in the host's store, status bar,
 * fake clipboard and fake navigation. The tests cover loading and ordering, the add, view and edit
 * dialog flow, soft deletion, clipboard paste, route actions, views and card summaries, sync
 * reporting, the agent actions, and reloading after a user change. StartAsync returns the model
 * the assertions act on. FakeSyncEngine lets one test raise SyncCompleted with chosen results
 * without running a sync.
 */
using Microsoft.Extensions.DependencyInjection;
using NextUI.Blazor.Services;
using NextUI.Core.Services;
using NextUI.Core.Sync;
using NextUI.Modules.Notes.Models;
using static NextUI.Modules.Notes.Components.Pages.NotesPageModel;

namespace NextUI.Modules.Notes.Tests;

public class NotesPageModelTests
{
    /// <summary>
    /// xUnit creates a new instance of the class for each test, so each test gets its own host and
    /// store.
    /// </summary>
    private readonly TestHost _host = new();

    /// <summary>
    /// Null when the status bar shows nothing.
    /// </summary>
    private string? StatusMessage => _host.Get<ISxStatusBarService>().Current?.Message;

    [Fact]
    public async Task Load_shows_live_notes_newest_edit_first_with_the_counts()
    {
        await _host.Store.SaveAsync(new NoteEntity { Title = "old", UpdatedAtTicks = 1 });
        await _host.Store.SaveAsync(new NoteEntity { Title = "new", UpdatedAtTicks = 2 });
        var deleted = new NoteEntity { Title = "deleted", UpdatedAtTicks = 3 };
        await _host.Store.SaveAsync(deleted);
        await _host.Store.DeleteAsync(deleted.Id);

        // The notes are saved straight to the store before the model starts, so the load must pick
        // them up.
        var model = await _host.StartAsync();

        Assert.False(model.IsLoading);
        // The order is by UpdatedAtTicks, highest first: 2 before 1. The deleted note, with ticks
        // 3, is left out.
        Assert.Equal(["new", "old"], model.VisibleNotes.Select(note => note.Title));
        // The three saves and the delete of one of them leave three ids waiting to sync, but only
        // two live notes, so the two counts differ.
        Assert.Equal("2 notes shown, 3 waiting to sync", model.PageSubtitle);
    }

    [Fact]
    public async Task Add_dialog_saves_a_trimmed_note_and_shows_it()
    {
        var model = await _host.StartAsync();

        await model.OpenAddDialogAsync();
        // The add dialog opens with an empty editor, so saving is not allowed yet.
        Assert.False(model.CanSaveNote);
        model.EditorTitle = "  Plan ";
        model.EditorContent = " Body\n";
        await model.SaveEditorNoteAsync();

        var note = Assert.Single(model.VisibleNotes);
        // "  Plan " and " Body\n" are stored trimmed as "Plan" and "Body".
        Assert.Equal(("Plan", "Body"), (note.Title, note.Content));
        // After a save the dialog switches to viewing the saved note, titled by it.
        Assert.True(model.IsViewingNote);
        Assert.Equal("Plan", model.GetDialogTitle());
    }

    [Fact]
    public async Task Edit_changes_the_same_note_and_back_then_close_leave_the_dialog()
    {
        var model = await _host.StartAsync();
        // The content comes first and the title second.
        var id = await model.CreateNoteAsync("Body", "Plan");

        model.OpenViewDialog(id!);
        model.SwitchToEditMode();
        model.EditorTitle = "Plan B";
        await model.SaveEditorNoteAsync();

        Assert.Equal("Plan B", Assert.Single(model.VisibleNotes).Title);
        model.SwitchToEditMode();
        // In edit mode the secondary action goes back to viewing; the second call, made in view
        // mode, closes the dialog.
        model.HandleDialogSecondaryAction();
        Assert.True(model.IsViewingNote);
        model.HandleDialogSecondaryAction();
        Assert.False(model.ShowNoteDialog);
    }

    [Fact]
    public async Task Delete_hides_the_note_and_keeps_it_deleted_and_pending()
    {
        var model = await _host.StartAsync();
        var id = await model.CreateNoteAsync("Body");

        await model.DeleteNoteAsync(id!);

        Assert.Empty(model.VisibleNotes);
        // The delete is soft: the entity stays in the store.
        Assert.True((await _host.Store.GetAsync(id!))!.IsDeleted);
        // The create and the delete touch the same id, so only one entity waits to sync.
        Assert.Equal(1, await _host.Store.GetPendingCountAsync());
    }

    [Fact]
    public async Task Paste_titles_the_note_by_its_first_line_and_blank_text_stores_nothing()
    {
        var model = await _host.StartAsync();

        // The leading blank line is skipped. The expected title drops the heading marks, the bold
        // markers and the link target of the first non-empty line.
        _host.Clipboard.Text = "\n## **Plan** for [today](x)\nmore";
        await model.HandlePasteNoteAsync();
        _host.Clipboard.Text = " ";
        await model.HandlePasteNoteAsync();

        Assert.Equal("Plan for today", model.GetDisplayTitle(Assert.Single(model.VisibleNotes)));
        // Whitespace-only clipboard text adds no note and reports this message instead.
        Assert.Equal("The clipboard holds no text.", StatusMessage);

        // Pasting while a note is open for editing adds a note and leaves the edited one alone.
        model.OpenEditDialog(model.VisibleNotes[0].Id);
        _host.Clipboard.Text = "Second";
        await model.HandlePasteNoteAsync();
        Assert.Equal(["Second", "Plan for today"], model.VisibleNotes.Select(model.GetDisplayTitle));
    }

    [Fact]
    public async Task Route_actions_add_once_per_address_and_paste_then_leave_for_notes()
    {
        var model = await _host.StartAsync();

        // "add" opens the editor only the first time; after the dialog is closed, the same action
        // does nothing.
        await model.HandleRouteActionAsync("add");
        Assert.True(model.IsDialogEditing);
        await model.HandleNoteDialogVisibleChanged(false);
        await model.HandleRouteActionAsync("add");
        Assert.False(model.ShowNoteDialog);

        _host.Clipboard.Text = "Pasted";
        await model.HandleRouteActionAsync("paste");
        Assert.Single(model.VisibleNotes);
        Assert.Equal("http://localhost/notes", _host.Navigation.Uri);
        // The paste action leaves for /notes by replacing the history entry, so the paste address
        // is not kept in history.
        Assert.True(_host.Navigation.Replaced);
    }

    [Fact]
    public async Task Views_switch_and_an_active_card_shows_all_until_deleted()
    {
        var model = await _host.StartAsync();
        model.SetListView();
        Assert.True(model.IsListView && !model.IsCardView);
        model.SetCardView();
        Assert.True(model.IsCardView && !model.IsListView);

        var id = await model.CreateNoteAsync(new string('a', 600));
        var note = Assert.Single(model.VisibleNotes);
        // The 600-character content is cut to 520 characters plus "...".
        Assert.Equal(new string('a', 520) + "...", model.GetCardSummary(note));
        model.ActivateCard(id!);
        Assert.True(model.ShouldRenderFullCardContent(note));
        Assert.Contains("is-active", model.GetCardClass(note));

        await model.DeleteNoteAsync(id!);
        // Once the note is deleted, the active state no longer applies to it.
        Assert.False(model.ShouldRenderFullCardContent(note));
        Assert.DoesNotContain("is-active", model.GetCardClass(note));
    }

    [Fact]
    public async Task Sync_reports_its_counts_and_the_indicator_follows_the_state()
    {
        var model = await _host.StartAsync();
        var status = _host.Get<ISyncStatusService>();
        // Before any sync the state is NeverSynced, and the indicator is shown for it.
        Assert.True(model.ShouldShowSyncIndicator(status.State));
        Assert.Equal("Never synced", model.GetSyncStateText(status.State));

        await model.CreateNoteAsync("Body");
        await _host.Get<ISyncEngine>().SyncAsync();

        // One note created before the sync gives 1 sent and 0 received; the time follows the fixed
        // prefix.
        Assert.StartsWith("Synced: 1 sent, 0 received at ", StatusMessage);
        Assert.Equal(0, model.PendingCount);
        // When nothing is pending after a sync, the indicator is hidden.
        Assert.False(model.ShouldShowSyncIndicator(status.State));
        await model.CreateNoteAsync("More");
        // A new note after the sync makes the state pending again.
        Assert.Equal("Changes waiting to sync", model.GetSyncStateText(status.State));
    }

    [Fact]
    public async Task A_failed_sync_shows_its_error_or_the_default_text()
    {
        var engine = new FakeSyncEngine();
        // The host's configure callback replaces the sync engine with the fake before the model is
        // built.
        var host = new TestHost(services => services.AddSingleton<ISyncEngine>(engine));
        await host.StartAsync();
        var statusBar = host.Get<ISxStatusBarService>();

        engine.Complete(new SyncResult(false, 0, 0, DateTimeOffset.UtcNow, "Offline"));
        Assert.Equal("Offline", statusBar.Current?.Message);
        engine.Complete(new SyncResult(false, 0, 0, DateTimeOffset.UtcNow));
        // With no ErrorMessage, the model falls back to its own default text.
        Assert.Equal("Sync failed.", statusBar.Current?.Message);
    }

    [Fact]
    public async Task Agent_actions_create_read_list_search_update_and_delete()
    {
        var model = await _host.StartAsync();

        var id = await model.CreateNoteAsync("Buy milk", "Shopping");

        Assert.Equal(new NoteDetail(id!, "Shopping", "Buy milk"), await model.GetNoteAsync(id!));
        Assert.Equal(id, Assert.Single(await model.ListNotesAsync()).Id);
        // The search ignores case: "MILK" finds "Buy milk".
        Assert.Equal(id, Assert.Single(await model.SearchNotesAsync("MILK")).Id);
        // A blank query returns nothing.
        Assert.Empty(await model.SearchNotesAsync(" "));
        Assert.True(await model.UpdateNoteAsync(id!, "Buy bread"));
        Assert.Equal("Buy bread", (await model.GetNoteAsync(id!))?.Title);
        // An update of an id that is not stored returns false.
        Assert.False(await model.UpdateNoteAsync("unknown", "Text"));
        await model.DeleteNoteAsync(id!);
        // After the delete, the note can no longer be read.
        Assert.Null(await model.GetNoteAsync(id!));
    }

    [Fact]
    public async Task A_user_change_loads_the_notes_again()
    {
        var model = await _host.StartAsync();
        await _host.Store.SaveAsync(new NoteEntity { Title = "From elsewhere" });
        // A save made outside the model does not refresh the model by itself.
        Assert.Empty(model.VisibleNotes);

        ((LocalUserProvider)_host.Get<ICurrentUserProvider>()).NotifyUserStateChanged();

        // Only the user-state notification makes the model load again; the cast requires the host
        // to register LocalUserProvider as ICurrentUserProvider.
        Assert.Single(model.VisibleNotes);
    }

    private sealed class FakeSyncEngine : ISyncEngine
    {
        public event Action<SyncResult>? SyncCompleted;

        /// <summary>
        /// Throws, so tests using this engine must not start a sync.
        /// </summary>
        public Task<SyncResult> SyncAsync() => throw new NotSupportedException();

        /// <summary>
        /// Raises SyncCompleted directly, as if a sync had ended with this result.
        /// </summary>
        public void Complete(SyncResult result) => SyncCompleted?.Invoke(result);
    }
}
