using Microsoft.AspNetCore.Identity;

namespace BRITELIX.SimpleIdentityProvider.Model;

public class ApplicationUser : IdentityUser
{
    public UserType UserType { get; set; }
}
