using System.Security.Cryptography;
using System.Text;

namespace BRITELIX.SimpleIdentityProvider.Helpers;

public static class Tools
{
    /// <summary>
    /// Returns the public properties of an object as a dictionary of names and values
    /// </summary>
    public static Dictionary<string, string> ConvertPocoToDictionary(object poco)
    {
        return poco.GetType()
            .GetProperties()
            .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
            .ToDictionary(p => p.Name, p => p.GetValue(poco)?.ToString() ?? string.Empty);
    }

    /// <summary>
    /// Returns the SHA-256 hash of the UTF-8 text as lower case hex (used as user id and token subject)
    /// </summary>
    public static string ComputeSha256HashAsHex(string text)
    {
        return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
    }
}
