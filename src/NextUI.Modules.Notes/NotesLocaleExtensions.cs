/*
 * Registers the Notes embedded locale resources with the shared localizer at most once per
 * process. It also offers a preload helper that makes sure registration has happened before the
 * requested cultures are loaded.
 */
using NextUI.Core;
using NextUI.Core.Localization;

namespace NextUI.Modules.Notes;

public static class NotesLocaleExtensions
{
    private static bool _initialized;

    /// <summary>
    /// Registers the NotesModule locale provider. Called automatically by AddNextUINotesModule().
    /// </summary>
    public static void AddNotesLocales(int priority = 10)
    {
        // Once the first call sets the flag, later calls are ignored, even if they pass a
        // different priority.
        if (_initialized) return;
        _initialized = true;

        NextUILocalizer.AddProvider(
            new EmbeddedResourceProvider(
                typeof(NotesLocaleExtensions).Assembly,
                "NextUI.Modules.Notes.Resources.Locales",
                priority));
    }

    public static async Task PreloadNotesLocalesAsync(params string[] cultures)
    {
        AddNotesLocales();
        await NextUILocalizer.PreloadAsync(cultures);
    }
}
