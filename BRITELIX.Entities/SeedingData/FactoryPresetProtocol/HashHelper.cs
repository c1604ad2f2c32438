using System.Security.Cryptography;
using System.Text;

namespace BRITELIX.Entities.SeedingData.FactoryPresetProtocol;

/// <summary>
/// Hash of the normalized seeding values, used to detect changes of factory-preset data.
/// </summary>
public static class HashHelper
{
    /// <summary>SHA-256 (hex) of the values joined by a separator that does not occur in them.</summary>
    public static string ComputeHash(List<string> values)
        => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(string.Join('\u001F', values))));
}
