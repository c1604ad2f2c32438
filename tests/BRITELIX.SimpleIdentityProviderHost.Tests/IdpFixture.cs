using System.Buffers.Text;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Npgsql;

namespace BRITELIX.SimpleIdentityProviderHost.Tests;

/// <summary>
/// The identity provider host, started once on Kestrel at its port with the database britelix_test_idp made anew
/// </summary>
public sealed class IdpFixture : WebApplicationFactory<Program>
{
    public const string Base = "http://localhost:5002";
    public const string Callback = "http://localhost:4200/callback";
    public const string AdminPassword = "Admin-Passw0rd1";
    public const string StandardPassword = "Standard-1";

    public IdpFixture()
    {
        using (var connection = new NpgsqlConnection("Host=localhost;Port=5432;Username=postgres;Password=postgres;Database=postgres"))
        {
            connection.Open();
            new NpgsqlCommand("DROP DATABASE IF EXISTS britelix_test_idp WITH (FORCE)", connection).ExecuteNonQuery();
        }
        UseKestrel();
        StartServer();
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:DefaultConnection", "Host=localhost;Port=5432;Database=britelix_test_idp;Username=postgres;Password=postgres");
        builder.UseSetting("Endpoints:Http:Port", "5002");
        builder.UseSetting("SimpleIdentityProvider:IdpSettings:Issuer", Base + "/");
        builder.UseSetting("SimpleIdentityProvider:IdpSettings:CallbackUrls", Callback + ", http://localhost:4200");
        builder.UseSetting("SimpleIdentityProvider:IdpSettings:DefaultAdministratorUserPassword", AdminPassword);
        builder.UseSetting("SimpleIdentityProvider:IdpSettings:StandardUserPasswordRequired", "true");
        builder.UseSetting("SimpleIdentityProvider:IdpSettings:DefaultStandardUserPassword", StandardPassword);
        builder.UseSetting("SimpleIdentityProvider:IdpSettings:UseLogoutConfirmation", "false");
    }
}

/// <summary>
/// A browser of the web front end: keeps the cookies, follows no redirect, signs in with the authorization code flow and PKCE
/// </summary>
public sealed class Browser(string scope = "openid profile roles offline_access britelix-api") : IDisposable
{
    private readonly HttpClient _http = new(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new() }) { BaseAddress = new Uri(IdpFixture.Base) };
    private readonly string _verifier = Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32));

    public string AuthorizeUrl => "/auth/authorize?client_id=britelix-ui&response_type=code&state=s1&code_challenge_method=S256"
        + $"&redirect_uri={Uri.EscapeDataString(IdpFixture.Callback)}&scope={Uri.EscapeDataString(scope)}"
        + $"&code_challenge={Base64Url.EncodeToString(SHA256.HashData(Encoding.ASCII.GetBytes(_verifier)))}";

    public Task<HttpResponseMessage> Get(string url) => _http.GetAsync(url);

    public Task<HttpResponseMessage> Post(string url, params (string Key, string Value)[] form) =>
        _http.PostAsync(url, new FormUrlEncodedContent(form.Select(f => KeyValuePair.Create(f.Key, f.Value))));

    public async Task<string> Location(Task<HttpResponseMessage> response) => (await response).Headers.Location!.OriginalString;

    public static string Uid(string page, string interaction) => Regex.Match(page, $"/interaction/([^/]+)/{interaction}\"").Groups[1].Value;

    /// <summary>
    /// authorize → login page → form post; returns where the form post redirects to
    /// </summary>
    public async Task<string> SignIn(string username, string password)
    {
        var loginPage = await _http.GetStringAsync(await Location(Get(AuthorizeUrl)));
        return await Location(Post($"/auth/interaction/{Uid(loginPage, "login")}/login", ("username", username), ("password", password)));
    }

    /// <summary>
    /// authorize with the session → code → token
    /// </summary>
    public async Task<JsonElement> Token()
    {
        var code = Regex.Match(await Location(Get(AuthorizeUrl)), "[?&]code=([^&]+)").Groups[1].Value;
        return await TokenRequest(("grant_type", "authorization_code"), ("client_id", "britelix-ui"), ("code", Uri.UnescapeDataString(code)),
            ("redirect_uri", IdpFixture.Callback), ("code_verifier", _verifier));
    }

    public async Task<JsonElement> TokenRequest(params (string Key, string Value)[] form)
    {
        var response = await Post("/auth/token", form);
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    public void Dispose() => _http.Dispose();
}
