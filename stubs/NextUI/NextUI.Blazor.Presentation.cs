// Stand-in for the NextUI framework: page models and the page component that drives one.
using Microsoft.AspNetCore.Components;

namespace NextUI.Blazor.Presentation;

public sealed class SxPresentationModelContext;

public abstract class SxPageModel : IDisposable
{
    private readonly List<Action> _disposeActions = [];

    public event Action? Changed;

    public ValueTask InitializeAsync(SxPresentationModelContext context, CancellationToken cancellationToken = default)
        => OnInitializeAsync(context, cancellationToken);

    protected virtual ValueTask OnInitializeAsync(SxPresentationModelContext context, CancellationToken cancellationToken)
        => ValueTask.CompletedTask;

    protected void OnDispose(Action action) => _disposeActions.Add(action);

    protected void NotifyChanged() => Changed?.Invoke();

    public void Dispose()
    {
        foreach (var action in _disposeActions)
            action();
        _disposeActions.Clear();
    }
}

/// <summary>
/// A page whose logic lives in a scoped page model: the page renders again whenever the model
/// changes, from whatever thread the change comes.
/// </summary>
public abstract class SxPage<TModel> : ComponentBase, IDisposable where TModel : SxPageModel
{
    [Inject]
    protected TModel Model { get; set; } = default!;

    protected override async Task OnInitializedAsync()
    {
        Model.Changed += OnModelChanged;
        await Model.InitializeAsync(new SxPresentationModelContext());
    }

    private void OnModelChanged() => _ = InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        Model.Changed -= OnModelChanged;
        Model.Dispose();
    }
}
