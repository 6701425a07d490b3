/*
 * Reads settings from an optional appsettings.json in the executable's folder; the file is loaded
 * once, on first use. A group turns the key into the section path "group:key".
 */
using Microsoft.Extensions.Configuration;

namespace GarvaNex.Common.Models;

/// <summary>
/// The settings in appsettings.json beside the executable: top-level keys, and one section per
/// group.
/// </summary>
public static class Configuration
{
    private static readonly Lazy<IConfigurationRoot> Root = new(() => new ConfigurationBuilder()
        .SetBasePath(AppContext.BaseDirectory)
        .AddJsonFile("appsettings.json", optional: true)
        .Build());

    public static string? GetValue(string key, string? group = null)
    {
        return Root.Value[group == null ? key : $"{group}:{key}"];
    }

    public static int GetIntValue(string key, string? group = null)
    {
        // A missing or non-numeric value gives 0, so "abc" gives 0.
        return int.TryParse(GetValue(key, group), out var value) ? value : 0;
    }

    public static bool GetBoolValue(string key, string? group = null)
    {
        // A missing or unparsable value gives false; "True" and "true" both parse as true.
        return bool.TryParse(GetValue(key, group), out var value) && value;
    }
}
