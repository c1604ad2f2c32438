using System.Security.Claims;
using BRITELIX.Utilities.Auth;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace BRITELIX.Utilities.Tests;

public class AuthExtensionsTests
{
    private static IServiceProvider Build(string required)
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Auth:Required"] = required,
            ["Auth:Authority"] = "http://localhost:5002",
            ["Auth:Audience"] = "britelix",
            ["Auth:Scopes"] = "api",
        }).Build();
        var services = new ServiceCollection().AddLogging();
        services.AddAuth(configuration);
        return services.BuildServiceProvider();
    }

    private static ClaimsPrincipal User(string? role) =>
        new(new ClaimsIdentity(role == null ? [] : [new Claim("role", role)], "test", "name", "role"));

    private static async Task<bool> Allowed(IServiceProvider provider, string policy, ClaimsPrincipal user) =>
        (await provider.GetRequiredService<IAuthorizationService>().AuthorizeAsync(user, policy)).Succeeded;

    [Fact]
    public async Task Policies_follow_the_role_when_auth_is_required()
    {
        var provider = Build("true");

        Assert.True(await Allowed(provider, "Administrator", User("administrator")));
        Assert.False(await Allowed(provider, "Administrator", User("standard")));
        Assert.True(await Allowed(provider, "Standard", User("standard")));
        Assert.False(await Allowed(provider, "Standard", User("administrator")));
        Assert.True(await Allowed(provider, "AdministratorOrStandard", User("standard")));
        Assert.True(await Allowed(provider, "AdministratorOrStandard", User("administrator")));
        Assert.False(await Allowed(provider, "AdministratorOrStandard", User(null)));
        Assert.NotNull(await provider.GetRequiredService<IAuthenticationSchemeProvider>().GetDefaultAuthenticateSchemeAsync());
    }

    [Fact]
    public async Task Policies_let_everyone_in_and_no_scheme_is_added_when_auth_is_not_required()
    {
        var provider = Build("false");

        Assert.True(await Allowed(provider, "Administrator", User(null)));
        Assert.True(await Allowed(provider, "Standard", User("administrator")));
        Assert.True(await Allowed(provider, "AdministratorOrStandard", User(null)));
        Assert.Null(provider.GetService<IAuthenticationSchemeProvider>());
    }
}
