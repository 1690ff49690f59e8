// Stand-in for the NextUI framework: the tiles that modules offer to the host's home page.
namespace NextUI.Core.Discovery;

public sealed record DiscoveryTile(string Route, string IconName, string DefaultTitle, string? RequiredRole);

public interface IDiscoveryAppTileProvider
{
    int Order { get; }

    IReadOnlyList<DiscoveryTile> GetTiles();
}
