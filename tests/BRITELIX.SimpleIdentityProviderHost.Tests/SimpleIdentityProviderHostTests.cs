using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using BRITELIX.Utilities.Auth;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.JsonWebTokens;

namespace BRITELIX.SimpleIdentityProviderHost.Tests;

public class SimpleIdentityProviderHostTests : IClassFixture<IdpFixture>
{
    private const string ChangePasswordUrl = "/auth/change-password?post_change_password_redirect_uri=http%3A%2F%2Flocalhost%3A4200%2Fsettings";

    [Theory]
    [InlineData("/health", "healthy")]
    [InlineData("/migration/code-migrations", "[]")]
    [InlineData("/migration/applied-migrations", "[]")]
    [InlineData("/migration/pending-migrations", "[]")]
    public async Task Health_and_migration_routes_answer(string path, string expected)
    {
        using var browser = new Browser();
        Assert.Equal(expected, await (await browser.Get(path)).Content.ReadAsStringAsync());
    }

    [Theory]
    [InlineData("administrator", IdpFixture.AdminPassword, "administrator")]
    [InlineData("alice", IdpFixture.StandardPassword, "standard")]
    public async Task User_signs_in_with_pkce_and_gets_a_token_and_userinfo(string username, string password, string role)
    {
        using var browser = new Browser();
        Assert.Contains("invalid_credentials=true", await browser.SignIn(username, "wrong"));
        Assert.StartsWith(IdpFixture.Callback, await browser.SignIn(username, password));

        var accessToken = (await browser.Token()).GetProperty("access_token").GetString();
        var jwt = new JsonWebToken(accessToken);
        Assert.Equal(role, jwt.GetClaim("role").Value);
        Assert.Equal(username, jwt.GetClaim("name").Value);
        Assert.Equal(["britelix-resource-server"], jwt.Audiences);

        var request = new HttpRequestMessage(HttpMethod.Get, "/auth/userinfo") { Headers = { Authorization = new("Bearer", accessToken) } };
        using var http = new HttpClient { BaseAddress = new Uri(IdpFixture.Base) };
        var userinfo = JsonDocument.Parse(await (await http.SendAsync(request)).Content.ReadAsStringAsync()).RootElement;
        Assert.Equal(Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(username))), userinfo.GetProperty("sub").GetString());
    }

    [Fact]
    public async Task Refresh_token_gives_a_new_access_token()
    {
        using var browser = new Browser();
        await browser.SignIn("alice", IdpFixture.StandardPassword);
        var token = await browser.Token();

        var refreshed = await browser.TokenRequest(("grant_type", "refresh_token"), ("client_id", "britelix-ui"), ("refresh_token", token.GetProperty("refresh_token").GetString()!));

        Assert.NotEqual(token.GetProperty("access_token").GetString(), refreshed.GetProperty("access_token").GetString());
        Assert.Equal("standard", new JsonWebToken(refreshed.GetProperty("access_token").GetString()).GetClaim("role").Value);
    }

    [Fact]
    public async Task Only_the_administrator_changes_the_password()
    {
        using var standard = new Browser();
        await standard.SignIn("alice", IdpFixture.StandardPassword);
        Assert.Contains("/Account/AccessDenied", await standard.Location(standard.Get(ChangePasswordUrl)));

        using var admin = new Browser();
        await admin.SignIn("administrator", IdpFixture.AdminPassword);
        // first from the password of the settings (the administrator gets stored), then back through the stored administrator
        foreach (var (oldPassword, newPassword) in new[] { (IdpFixture.AdminPassword, "Admin-Passw0rd2"), ("Admin-Passw0rd2", IdpFixture.AdminPassword) })
        {
            var uid = Browser.Uid(await (await admin.Get(ChangePasswordUrl)).Content.ReadAsStringAsync(), "change-password");
            Assert.Equal("http://localhost:4200/settings", await admin.Location(admin.Post($"/auth/interaction/{uid}/change-password",
                ("change-password-btn", "confirmed"), ("old_password", oldPassword), ("new_password", newPassword), ("new_password2", newPassword))));

            using var other = new Browser();
            Assert.Contains("invalid_credentials=true", await other.SignIn("administrator", oldPassword));
            Assert.StartsWith(IdpFixture.Callback, await other.SignIn("administrator", newPassword));
        }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task Logout_ends_the_session(bool confirmation)
    {
        using var browser = new Browser();
        await browser.SignIn("alice", IdpFixture.StandardPassword);
        Assert.Contains("code=", await browser.Location(browser.Get(browser.AuthorizeUrl)));

        var response = await browser.Get("/auth/logout?post_logout_redirect_uri=http%3A%2F%2Flocalhost%3A4200" + (confirmation ? "&logout_confirmation=true" : ""));
        if (confirmation)
        {
            var uid = Browser.Uid(await response.Content.ReadAsStringAsync(), "logout");
            response = await browser.Post($"/auth/interaction/{uid}/logout", ("logout-btn", "confirmed"));
        }

        Assert.Equal("http://localhost:4200", response.Headers.Location!.OriginalString);
        Assert.Contains("/auth/login?ReturnUrl=", await browser.Location(browser.Get(browser.AuthorizeUrl)));
    }

    [Fact]
    public async Task Language_is_set_and_read()
    {
        using var browser = new Browser();
        Assert.Equal(HttpStatusCode.BadRequest, (await browser.Post("/language?lang=x")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await browser.Post("/language?lang=DE")).StatusCode);
        Assert.Equal("\"de\"", await (await browser.Get("/language")).Content.ReadAsStringAsync());
        Assert.EndsWith("?lang=de", await browser.SignIn("alice", IdpFixture.StandardPassword));
    }

    [Fact]
    public async Task Its_tokens_pass_the_policies_of_AddAuth()
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Auth:Required"] = "true",
            ["Auth:Authority"] = IdpFixture.Base + "/",
            ["Auth:IdentityProviderUrl"] = IdpFixture.Base + "/auth",
            ["Auth:Audience"] = "britelix-resource-server",
            ["Auth:Scopes"] = "britelix-api",
        });
        builder.Services.AddAuth(builder.Configuration);
        await using var app = builder.Build();
        app.UseAuthentication();
        app.UseAuthorization();
        app.MapGet("/admin", () => "ok").RequireAuthorization("Administrator");
        app.MapGet("/any", () => "ok").RequireAuthorization("AdministratorOrStandard");
        await app.StartAsync();
        var api = app.GetTestClient();

        async Task<string?> TokenOf(string username, string password, string? scope = null)
        {
            using var browser = scope == null ? new Browser() : new Browser(scope);
            await browser.SignIn(username, password);
            return (await browser.Token()).GetProperty("access_token").GetString();
        }
        async Task<HttpStatusCode> Call(string path, string? token)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            request.Headers.Authorization = token == null ? null : new AuthenticationHeaderValue("Bearer", token);
            return (await api.SendAsync(request)).StatusCode;
        }

        var administrator = await TokenOf("administrator", IdpFixture.AdminPassword);
        var standard = await TokenOf("alice", IdpFixture.StandardPassword);
        var withoutApiScope = await TokenOf("administrator", IdpFixture.AdminPassword, "openid profile roles");

        Assert.Equal(HttpStatusCode.OK, await Call("/admin", administrator));
        Assert.Equal(HttpStatusCode.OK, await Call("/any", standard));
        Assert.Equal(HttpStatusCode.Forbidden, await Call("/admin", standard));
        Assert.Equal(HttpStatusCode.Unauthorized, await Call("/any", null));
        Assert.Equal(HttpStatusCode.Unauthorized, await Call("/any", withoutApiScope));
    }
}
