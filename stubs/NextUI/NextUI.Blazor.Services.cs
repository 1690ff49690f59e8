// Stand-in for the NextUI framework: the status bar, navigation and clipboard services.
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using NextUI.Blazor.Components;

namespace NextUI.Blazor.Services;

public enum SxStatusBarLifetime
{
    AutoHide,
    Persistent
}

public sealed class SxStatusBarMessage
{
    public string? Title { get; init; }
    public string? Message { get; init; }
    public string? Detail { get; init; }
    public MessageIntent Intent { get; init; }
    public bool Dismissible { get; init; }
    public SxStatusBarLifetime Lifetime { get; init; }
    public int AutoHideMilliseconds { get; init; }
}

public interface ISxStatusBarService
{
    /// <summary>The message the host shows now, or null.</summary>
    SxStatusBarMessage? Current { get; }

    event Action? Changed;

    void Show(SxStatusBarMessage message);
    void ShowInfo(string message, string? title = null, string? detail = null, int autoHideMilliseconds = 3000);
    void ShowSuccess(string message, string? title = null, string? detail = null, int autoHideMilliseconds = 3000);
    void ShowError(string message, string? title = null, bool dismissible = true);
}

public sealed class SxStatusBarService : ISxStatusBarService
{
    public SxStatusBarMessage? Current { get; private set; }

    public event Action? Changed;

    public void Show(SxStatusBarMessage message)
    {
        Current = message;
        Changed?.Invoke();
        if (message.Lifetime == SxStatusBarLifetime.AutoHide && message.AutoHideMilliseconds > 0)
            _ = HideLaterAsync(message);
    }

    private async Task HideLaterAsync(SxStatusBarMessage message)
    {
        await Task.Delay(message.AutoHideMilliseconds);
        // A newer message stays.
        if (Current != message) return;
        Current = null;
        Changed?.Invoke();
    }

    public void ShowInfo(string message, string? title = null, string? detail = null, int autoHideMilliseconds = 3000)
        => Show(new() { Message = message, Title = title, Detail = detail, Intent = MessageIntent.Info, AutoHideMilliseconds = autoHideMilliseconds });

    public void ShowSuccess(string message, string? title = null, string? detail = null, int autoHideMilliseconds = 3000)
        => Show(new() { Message = message, Title = title, Detail = detail, Intent = MessageIntent.Success, AutoHideMilliseconds = autoHideMilliseconds });

    public void ShowError(string message, string? title = null, bool dismissible = true)
        => Show(new() { Message = message, Title = title, Intent = MessageIntent.Error, Dismissible = dismissible, Lifetime = SxStatusBarLifetime.Persistent });
}

public sealed class SxNavigateOptions
{
    public bool Replace { get; init; }
}

public interface ISxNavigationService
{
    Task NavigateToAsync(string uri, SxNavigateOptions? options = null);
}

public sealed class SxNavigationService(NavigationManager navigationManager) : ISxNavigationService
{
    public Task NavigateToAsync(string uri, SxNavigateOptions? options = null)
    {
        navigationManager.NavigateTo(uri, new NavigationOptions { ReplaceHistoryEntry = options?.Replace ?? false });
        return Task.CompletedTask;
    }
}

public interface IClipboardService
{
    ValueTask<string?> GetTextAsync();
}

public sealed class ClipboardService(IJSRuntime js) : IClipboardService
{
    public ValueTask<string?> GetTextAsync() => js.InvokeAsync<string?>("navigator.clipboard.readText");
}
