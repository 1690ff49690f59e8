/*
 * Builds a service provider for Notes module tests from the application's own registrations,
 * swapping navigation and clipboard for in-memory fakes that tests can read and set. Tests resolve
 * everything through one scope, start a notes page model with StartAsync, then inspect the note
 * store, navigation and clipboard.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using NextUI.Blazor.Presentation;
using NextUI.Blazor.Services;
using NextUI.Modules.Notes.Components.Pages;
using NextUI.Modules.Notes.Models;
using NextUI.Sync.Storage;

namespace NextUI.Modules.Notes.Tests;

/// <summary>Services built as the host builds them, with only the browser's parts replaced.</summary>
internal sealed class TestHost
{
    /// <summary>
    /// The configure callback runs after the defaults, so a test's registration of a type overrides
    /// the default when resolved singly.
    /// </summary>
    public TestHost(Action<IServiceCollection>? configure = null)
    {
        var services = new ServiceCollection().AddNextUI();
        services.AddNextUINotesModule();
        services.AddNextUINotesModule();
        services.AddSingleton<NavigationManager>(Navigation);
        services.AddSingleton<IClipboardService>(Clipboard);
        configure?.Invoke(services);
        // Every resolution uses this one scope, so scoped services such as the database context
        // stay the same instance across calls.
        Services = services.BuildServiceProvider().CreateScope().ServiceProvider;
    }

    public IServiceProvider Services { get; }
    public TestNavigationManager Navigation { get; } = new();
    public TestClipboard Clipboard { get; } = new();

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    public SyncableStore<NoteEntity> Store => Get<SyncableDbContext>().GetStore<NoteEntity>()!;

    public async Task<NotesPageModel> StartAsync()
    {
        var model = Get<NotesPageModel>();
        await model.InitializeAsync(new SxPresentationModelContext());
        return model;
    }
}

internal sealed class TestNavigationManager : NavigationManager
{
    /// <summary>
    /// Starts on the notes URL with an action query already present.
    /// </summary>
    public TestNavigationManager() => Initialize("http://localhost/", "http://localhost/notes?action=x");

    public bool Replaced { get; private set; }

    protected override void NavigateToCore(string uri, NavigationOptions options)
    {
        // Keeps only the last navigation's replace flag; the URI is updated in place.
        Replaced = options.ReplaceHistoryEntry;
        Uri = ToAbsoluteUri(uri).ToString();
    }
}

internal sealed class TestClipboard : IClipboardService
{
    public string? Text { get; set; }

    public ValueTask<string?> GetTextAsync() => ValueTask.FromResult(Text);
}
