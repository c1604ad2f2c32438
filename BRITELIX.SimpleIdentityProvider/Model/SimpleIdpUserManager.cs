using System.Security.Claims;
using BRITELIX.SimpleIdentityProvider.Helpers;
using BRITELIX.SimpleIdentityProvider.Options;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;

namespace BRITELIX.SimpleIdentityProvider.Model;

/// <summary>
/// User manager of the identity provider. The administrator (IdpSettings.AdministratorUserName) is stored in the database
/// once the administrator changed the password; until then the password hash of the configuration applies.
/// Every other user name is a standard user, with the standard user password of the configuration if one is required.
/// </summary>
public class SimpleIdpUserManager : UserManager<ApplicationUser>
{
    private readonly IdpSettings _idpSettings;

    public SimpleIdpUserManager(IUserStore<ApplicationUser> store, IOptions<IdentityOptions> optionsAccessor, IPasswordHasher<ApplicationUser> passwordHasher,
        IEnumerable<IUserValidator<ApplicationUser>> userValidators, IEnumerable<IPasswordValidator<ApplicationUser>> passwordValidators, ILookupNormalizer keyNormalizer,
        IdentityErrorDescriber errors, IServiceProvider services, ILogger<UserManager<ApplicationUser>> logger, SimpleIdentityProviderOptions simpleidpOptions)
        : base(store, optionsAccessor, passwordHasher, userValidators, passwordValidators, keyNormalizer, errors, services, logger)
    {
        _idpSettings = simpleidpOptions.IdpSettings;
    }

    public override async Task<ApplicationUser?> FindByNameAsync(string userName)
    {
        var user = await base.FindByNameAsync(userName);
        if (user != null || string.IsNullOrWhiteSpace(userName))
        {
            return user;
        }

        var isAdministrator = string.Equals(userName, _idpSettings.AdministratorUserName, StringComparison.OrdinalIgnoreCase);
        var name = isAdministrator ? _idpSettings.AdministratorUserName : userName;
        var id = Tools.ComputeSha256HashAsHex(name);

        return new ApplicationUser()
        {
            Id = id,
            UserName = name,
            NormalizedUserName = NormalizeName(name),
            UserType = isAdministrator ? UserType.Administrator : UserType.Standard,
            PasswordHash = isAdministrator ? _idpSettings.DefaultAdministratorUserPassword : _idpSettings.DefaultStandardUserPassword,
            SecurityStamp = id
        };
    }

    /// <summary>
    /// The session cookie is revalidated through the user name, as users of the configuration have no database row
    /// </summary>
    public override async Task<ApplicationUser?> GetUserAsync(ClaimsPrincipal principal)
    {
        var userName = GetUserName(principal);
        return string.IsNullOrEmpty(userName) ? null : await FindByNameAsync(userName);
    }

    public override Task<bool> CheckPasswordAsync(ApplicationUser user, string password)
    {
        if (user?.UserType == UserType.Standard && !_idpSettings.StandardUserPasswordRequired)
        {
            return Task.FromResult(true);
        }

        return base.CheckPasswordAsync(user!, password);
    }

    public override async Task<IdentityResult> ChangePasswordAsync(ApplicationUser user, string currentPassword, string newPassword)
    {
        if (await base.FindByIdAsync(user.Id) != null)
        {
            return await base.ChangePasswordAsync(user, currentPassword, newPassword);
        }

        // the user of the configuration is stored with the new password
        if (!await CheckPasswordAsync(user, currentPassword))
        {
            return IdentityResult.Failed(ErrorDescriber.PasswordMismatch());
        }

        return await CreateAsync(user, newPassword);
    }

    public override Task<IList<string>> GetRolesAsync(ApplicationUser user)
    {
        IList<string> roles = [user.UserType == UserType.Administrator ? SimpleIdentityProviderConstants.DefaultRoles.ADMINISTRATOR : SimpleIdentityProviderConstants.DefaultRoles.STANDARD];
        return Task.FromResult(roles);
    }
}
