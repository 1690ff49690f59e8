// Stand-in for the NextUI framework: the localizer and the provider of embedded JSON texts.
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace NextUI.Core.Localization;

public sealed class NextUILocalizer : INextUILocalizer
{
    // Providers are process-wide, ordered by priority, highest first; the array is replaced, never
    // changed, so that readers on other threads see a whole list.
    private static EmbeddedResourceProvider[] _providers = [];

    public static void AddProvider(EmbeddedResourceProvider provider)
        => _providers = [.. _providers.Append(provider).OrderByDescending(p => p.Priority)];

    public static Task PreloadAsync(params string[] cultures)
    {
        // A lookup reads and caches every file on the culture's fallback path; the key is not needed.
        foreach (var provider in _providers)
            foreach (var culture in cultures)
                provider.Find(culture, string.Empty);
        return Task.CompletedTask;
    }

    public string CultureName => CultureInfo.CurrentUICulture.Name;

    public string this[string key]
        => _providers.Select(p => p.Find(CultureName, key)).FirstOrDefault(text => text is not null) ?? key;

    public string this[string key, params object[] arguments]
        => string.Format(CultureInfo.CurrentCulture, this[key], arguments);
}

/// <summary>Reads the flat JSON resource {baseName}.{culture}.json (key to text) from the assembly.</summary>
public sealed class EmbeddedResourceProvider(Assembly assembly, string baseName, int priority)
{
    private readonly ConcurrentDictionary<string, Dictionary<string, string>?> _cultures = new();

    public int Priority => priority;

    /// <summary>Looks in the culture, then its parents (fr-FR, fr), then in English.</summary>
    public string? Find(string cultureName, string key)
    {
        for (var culture = CultureInfo.GetCultureInfo(cultureName); culture.Name != ""; culture = culture.Parent)
        {
            if (Load(culture.Name)?.GetValueOrDefault(key) is { } text)
                return text;
        }

        return Load("en")?.GetValueOrDefault(key);
    }

    private Dictionary<string, string>? Load(string cultureName) => _cultures.GetOrAdd(cultureName, name =>
    {
        using var stream = assembly.GetManifestResourceStream($"{baseName}.{name}.json");
        return stream is null ? null : JsonSerializer.Deserialize<Dictionary<string, string>>(stream);
    });
}
