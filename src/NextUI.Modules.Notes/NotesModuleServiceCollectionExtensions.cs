/*
 * Wires the Notes module into a service collection by registering its locales, route assembly,
 * NoteEntity as a syncable entity, the discovery tile provider and the agent page model, then
 * returns the same collection for chaining.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using NextUI.Blazor.Presentation.Agent;
using NextUI.Core.Discovery;
using NextUI.Modules.Notes.Components.Pages;
using NextUI.Modules.Notes.Discovery;
using NextUI.Modules.Notes.Models;
using NextUI.Sync;

namespace NextUI.Modules.Notes;

/// <summary>
/// Dependency injection extensions for the Notes module.
/// </summary>
public static class NotesModuleServiceCollectionExtensions
{
    public static IServiceCollection AddNextUINotesModule(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        // Locale registration is static and process-wide, so it runs only once even across several
        // service collections.
        NotesLocaleExtensions.AddNotesLocales();
        services.AddNextUIRouteAssembly(typeof(NotesModuleServiceCollectionExtensions).Assembly);
        services.AddSyncableEntity<NoteEntity>();
        // TryAddEnumerable skips this descriptor when the same implementation is already
        // registered, so calling this method twice still adds only one tile provider.
        services.TryAddEnumerable(ServiceDescriptor.Scoped<IDiscoveryAppTileProvider, NotesDiscoveryAppTileProvider>());
        services.AddNextUIAgentPage<NotesPageModel>();

        return services;
    }
}
