// Stand-in for the NextUI framework: one local user; sign-in is not rebuilt.
namespace NextUI.Core.Services;

public interface ICurrentUserProvider;

public interface ICurrentUserStateNotifier
{
    event Action? UserStateChanged;
}

public sealed class LocalUserProvider : ICurrentUserProvider, ICurrentUserStateNotifier
{
    public event Action? UserStateChanged;

    /// <summary>Tells the listeners that the user's state changed.</summary>
    public void NotifyUserStateChanged() => UserStateChanged?.Invoke();
}
