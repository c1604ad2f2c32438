/*
 * Keeps one parsed JSON file per path in a static cache and serves its values by dotted key.
 * GetInstance returns the cached reader or parses the file, throwing if the file is missing;
 * Dispose removes the reader from the cache and frees its document.
 */
using System.Collections.Concurrent;
using System.Text.Json;

namespace BRITELIX.Entities.HelperClasses;

public sealed class JsonReader : IDisposable
{
    private JsonDocument? _jsonDocument;

    private static readonly ConcurrentDictionary<string, JsonReader> _instances = new();

    private JsonReader(string filePath)
    {
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException($"The file '{filePath}' was not found.");
        }

        var jsonString = File.ReadAllText(filePath);
        _jsonDocument = JsonDocument.Parse(jsonString, default);
    }

    public static JsonReader GetInstance(string filePath)
    {
        return _instances.GetOrAdd(filePath, path => new JsonReader(path));
    }

    /// <summary>
    /// The key is lower-cased and the lookup is case-sensitive, so only lower-case property names
    /// match: A.B reads a, then b. A missing step or a non-object gives null, and non-string values
    /// return their raw JSON text.
    /// </summary>
    public string? Get(string key)
    {
        if (string.IsNullOrEmpty(key) || _jsonDocument == null)
        {
            return null;
        }

        var parts = key
            .ToLowerInvariant()
            .Split('.')
            ;

        JsonElement current = _jsonDocument.RootElement;

        foreach (var part in parts)
        {
            if (current.ValueKind != JsonValueKind.Object)
            {
                return null;
            }

            if (!current.TryGetProperty(part, out current))
            {
                return null;
            }
        }

        return current.ToString();
    }

    public string? this[string key] => Get(key);

    public void Dispose()
    {
        foreach (var entry in _instances)
        {
            if (ReferenceEquals(entry.Value, this))
            {
                _instances.TryRemove(entry);
            }
        }

        _jsonDocument?.Dispose();
        _jsonDocument = null;
    }
}
