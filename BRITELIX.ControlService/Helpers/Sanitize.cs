/*
 * Joins the non-empty segments into one forward-slash path that always starts with '/', rewriting
 * encoded slashes, backslashes and "../" or "./" into plain slashes.
 */
using System.IO;
using System.Linq;


namespace BRITELIX.ControlService.Helpers;

public static class Sanitize
{
    internal static string BuildPath(params string[] pathParams)
    {
        var filtered = pathParams?.Where(p => !string.IsNullOrEmpty(p))?.ToArray();

        var cleanPath = Path.Join(filtered ?? Array.Empty<string>())
            .Replace("%2F", "/")
            .Replace("%2f", "/")
            .Replace("\\", "/")
            .Replace("../", "/")
            .Replace("./", "/");

        if (cleanPath == ".." || cleanPath.EndsWith("/.."))
        {
            // Drops a trailing "..": "a/.." becomes "/a/" and a bare ".." ends as "/".
            cleanPath = cleanPath[..^2];
        }

        // make absolute
        if (!cleanPath.StartsWith('/'))
        {
            cleanPath = "/" + cleanPath;
        }

        return cleanPath;
    }
}
