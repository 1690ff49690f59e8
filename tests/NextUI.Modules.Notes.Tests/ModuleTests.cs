/*
 * Builds a TestHost in each test and checks three things: the Notes module's registration gives a
 * page model and exactly one discovery tile for /notes, preloaded English texts resolve through
 * the localizer, and a UI culture with no resource file of its own still gets the English text.
 */
using System.Globalization;
using NextUI.Core;
using NextUI.Core.Discovery;
using NextUI.Modules.Notes.Components.Pages;
using NextUI.Modules.Notes.Discovery;

namespace NextUI.Modules.Notes.Tests;

public class ModuleTests
{
    [Fact]
    public void Registration_twice_gives_the_page_model_and_one_notes_tile()
    {
        var host = new TestHost();

        Assert.NotNull(host.Get<NotesPageModel>());
        // The tiles of every registered provider are flattened before Assert.Single, so a
        // duplicate tile from any provider would fail here.
        var tile = Assert.Single(host.Get<IEnumerable<IDiscoveryAppTileProvider>>().SelectMany(provider => provider.GetTiles()));
        Assert.Equal("/notes", tile.Route);
        // A provider built by hand with an empty second argument yields no tiles, so the tile
        // found above depends on what the container passes it.
        Assert.Empty(new NotesDiscoveryAppTileProvider(host.Get<INextUILocalizer>(), []).GetTiles());
    }

    [Fact]
    public async Task Preloaded_texts_are_english()
    {
        await NotesLocaleExtensions.PreloadNotesLocalesAsync("en");
        var host = new TestHost();

        Assert.Equal("Notes", host.Get<INextUILocalizer>()["Notes.PageTitle"]);
    }

    [Fact]
    public void A_culture_without_its_own_file_falls_back_to_english()
    {
        var localizer = new TestHost().Get<INextUILocalizer>();
        var culture = CultureInfo.CurrentUICulture;
        // The localizer was resolved before this line and must read the culture at lookup time to
        // see fr-FR; the finally restores the thread's culture so later tests are unaffected.
        CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("fr-FR");
        try
        {
            Assert.Equal("Notes", localizer["Notes.PageTitle"]);
        }
        finally
        {
            CultureInfo.CurrentUICulture = culture;
        }
    }
}
