// Stand-in for the NextUI framework: the localizer that the module reads its texts through.
namespace NextUI.Core;

public interface INextUILocalizer
{
    /// <summary>The text for the key in the current UI culture, or the key itself when no provider holds it.</summary>
    string this[string key] { get; }

    /// <summary>The text for the key, formatted with the arguments in the current culture.</summary>
    string this[string key, params object[] arguments] { get; }

    string CultureName { get; }
}
