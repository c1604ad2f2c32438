using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace BRITELIX.SimpleIdentityProvider.Model;

/// <summary>
/// Database of the identity provider: ASP.NET Identity users and the OpenIddict applications, authorizations, scopes and tokens
/// </summary>
public class SimpleIdpDbContext : IdentityDbContext<ApplicationUser>
{
    public SimpleIdpDbContext(DbContextOptions<SimpleIdpDbContext> options) : base(options)
    {
    }
}
