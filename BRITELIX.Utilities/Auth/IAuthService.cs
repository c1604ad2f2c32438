/*
 * Contract for checking whether auth is required and reading validated token claims.
 */
using System.Reflection.Metadata;

namespace BRITELIX.Utilities.Auth
{
    public interface IAuthService
    {
        bool AuthIsRequired { get; }
        Task<IDictionary<string, object>> ClaimsFromJwtToken(string jwtToken);
    }
}
