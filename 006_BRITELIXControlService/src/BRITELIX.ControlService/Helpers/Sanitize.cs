using System.IO;
using System.Linq;


namespace BRITELIX.ControlService.Helpers;

public static class Sanitize
{
    internal static string BuildPath(params string[] pathParams)
    {
        var filtered = pathParams?.Where(p => !string.IsNullOrEmpty(p))?.ToArray();

        var cleanPath = Path.Combine(filtered ?? Array.Empty<string>())
            .Replace("\\", "/")
            .Replace("../", "/")
            .Replace("./", "/")
            .Replace("%2F", "/")
            .Replace("%2f", "/");

        // make absolute
        if (!cleanPath.StartsWith('/'))
        {
            cleanPath = "/" + cleanPath;
        }

        return cleanPath;
    }
}
