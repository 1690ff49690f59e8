// Stand-in for the NextUI framework: registration of agent-visible page models.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace NextUI.Blazor.Presentation.Agent;

public static class SxAgentPageServiceCollectionExtensions
{
    /// <summary>Scoped, so that the page and the agent in one circuit share the model.</summary>
    public static IServiceCollection AddNextUIAgentPage<TPage>(this IServiceCollection services) where TPage : SxPageModel
    {
        services.TryAddScoped<TPage>();
        return services;
    }
}
