/*
 * Wires the identity provider into the host builder. It registers a Postgres-backed
 * SimpleIdpDbContext that both ASP.NET Core Identity and OpenIddict store their data in, and
 * Quartz so OpenIddict can run its background jobs. It sets up two cookies whose security
 * attributes come from one shared helper, and an OpenIddict server and validation stack whose
 * endpoints all sit under IdpSettings.AuthPath. It also registers the startup worker that seeds
 * client and scope records and swaps in the custom user manager. AddSimpleIdentityProvider must
 * run before the host is built, because everything it does is service registration.
 */
using System.Web;
using BRITELIX.SimpleIdentityProvider.Model;
using BRITELIX.SimpleIdentityProvider.Options;
using BRITELIX.SimpleIdentityProvider.Workers;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Npgsql;
using OpenIddict.Abstractions;
using OpenIddict.Core;
using OpenIddict.Validation;
using Quartz;


namespace BRITELIX.SimpleIdentityProvider.Server;

public static class AddServerExtensions
{
    /// <summary>
    /// Carries the cookie settings that the external-login cookie and the Identity application
    /// cookie share, so both get the same SameSite, HttpOnly, Secure and essential flags.
    /// </summary>
    class CommonCookieAttributes
    {
        public SameSiteMode SameSite { get; set; }
        public bool HttpOnly { get; set; }
        public CookieSecurePolicy SecurePolicy { get; set; }
        public bool IsEssential { get; set; }
    }
    /// <summary>
    /// Called inside each cookie's configuration delegate, so the values are recomputed whenever
    /// those options are built, not once at registration.
    /// </summary>
    private static CommonCookieAttributes GetCommonCookieAttributes(this IHostApplicationBuilder builder, SimpleIdentityProviderOptions simpleidpOptions)
    {
        var isIssuerHttps = simpleidpOptions.IdpSettings.Issuer.StartsWith("https://");
        var callbackUrls = simpleidpOptions.IdpSettings.GetCallbackUrls();
        var isCallbackHttp = !string.IsNullOrEmpty(callbackUrls.FirstOrDefault(url => url.StartsWith("http://")));
        
        // The Secure flag depends on the environment and the issuer scheme. Development always
        // gets None. Elsewhere, an issuer starting with https gives Always, and any other issuer
        // gives None, so cookies still work over plain HTTP.
        CookieSecurePolicy cookieSecurePolicy = CookieSecurePolicy.SameAsRequest;
        if (builder.Environment.IsDevelopment())
        {
            cookieSecurePolicy = CookieSecurePolicy.None;
        }
        else if (isIssuerHttps)
        {
            cookieSecurePolicy = CookieSecurePolicy.Always;
        }
        else
        {
            cookieSecurePolicy = CookieSecurePolicy.None;
        }
        // SameSite is relaxed to None only for secure cookies when several callback URLs are
        // configured, because browsers reject SameSite=None without Secure. For example, an https
        // issuer outside development with two callbacks gives Always and None, while the same
        // setup with one callback gives Always and Strict.
        var sameSiteMode = cookieSecurePolicy == CookieSecurePolicy.Always && callbackUrls.Count() > 1 ? SameSiteMode.None : SameSiteMode.Strict;
        var httpOnly = true;
        var isEssential = true;
        
        var commonAttributes = new CommonCookieAttributes()
        {
            SameSite = sameSiteMode,
            HttpOnly = httpOnly,
            SecurePolicy = cookieSecurePolicy,
            IsEssential = isEssential,
        };
        return commonAttributes;
    }
    public static IHostApplicationBuilder AddSimpleIdentityProvider(this IHostApplicationBuilder builder, SimpleIdentityProviderOptions simpleidpOptions)
    {
        // Fails fast before any registration happens, because every later step reads from the
        // options.
        if (simpleidpOptions == null)
        {
            throw new ArgumentException(nameof(simpleidpOptions));
        }
        
        // UseOpenIddict adds OpenIddict's application, authorization, scope and token entity sets
        // to the same context that Identity uses.
        builder.Services.AddDbContext<SimpleIdpDbContext>(options =>
        {
            options.UseNpgsql(simpleidpOptions.ConnectionString);
            options.UseOpenIddict();
        });

        builder.Services.AddIdentity<ApplicationUser, IdentityRole>().AddEntityFrameworkStores<SimpleIdpDbContext>();
        // The in-memory job store keeps no schedule across restarts. The jobs are registered again
        // on every start through OpenIddict's UseQuartz below.
        builder.Services.AddQuartz(options =>
        {
            options.UseSimpleTypeLoader();
            options.UseInMemoryStore();
        });

        // On shutdown, the host waits for running Quartz jobs to finish instead of interrupting
        // them.
        builder.Services.AddQuartzHostedService(options =>
        {
            options.WaitForJobsToComplete = true;
        });

        // A separate named cookie scheme with a 365-day sliding lifetime. Setting its path to the
        // auth prefix means the browser sends it only with requests under that prefix.
        builder.Services.AddAuthentication()
        .AddCookie("bodhi-simpleidp", options =>
        {
            var cookieAttributes = builder.GetCommonCookieAttributes(simpleidpOptions);
            options.Cookie.Name = "bodhi-simpleidp";
            options.Cookie.HttpOnly = cookieAttributes.HttpOnly;
            options.Cookie.SecurePolicy = cookieAttributes.SecurePolicy;
            options.Cookie.SameSite = cookieAttributes.SameSite;
            options.Cookie.IsEssential = cookieAttributes.IsEssential;
            options.Cookie.Path = "/" + simpleidpOptions.IdpSettings.AuthPath;
            options.SlidingExpiration = true;
            options.ExpireTimeSpan = TimeSpan.FromDays(365);
        });

        builder.Services.AddOpenIddict()
            .AddCore(options =>
            {
                options.UseEntityFrameworkCore()
                .UseDbContext<SimpleIdpDbContext>();
                options.UseQuartz();
            })
            .AddServer(options =>
            {
                // Every protocol endpoint is built from the same prefix. For example, with
                // AuthPath "auth" the token endpoint becomes "/auth/token" and discovery becomes
                // "/auth/.well-known/openid-configuration".
                options.SetConfigurationEndpointUris("/" + simpleidpOptions.IdpSettings.AuthPath + "/.well-known/openid-configuration")
                    .SetAuthorizationEndpointUris("/" + simpleidpOptions.IdpSettings.AuthPath + "/authorize")
                    .SetTokenEndpointUris("/" + simpleidpOptions.IdpSettings.AuthPath + "/token")
                    .SetEndSessionEndpointUris("/" + simpleidpOptions.IdpSettings.AuthPath + "/logout")
                    .SetUserInfoEndpointUris("/" + simpleidpOptions.IdpSettings.AuthPath + "/userinfo")
                    .SetIntrospectionEndpointUris("/" + simpleidpOptions.IdpSettings.AuthPath + "/introspect")
                    .SetRevocationEndpointUris("/" + simpleidpOptions.IdpSettings.AuthPath + "/revoke")
                    .SetEndUserVerificationEndpointUris("/" + simpleidpOptions.IdpSettings.AuthPath + "/verify");

                // Only the authorization code and refresh token grants are accepted. Together with
                // the PKCE requirement set on the client by the worker, this makes code exchange
                // require a verifier.
                options.AllowAuthorizationCodeFlow()
                        .AllowRefreshTokenFlow();

                // The encryption key is still registered even though access tokens are left
                // unencrypted on the next line. OpenIddict uses it for the other tokens it
                // protects.
                options.AddEncryptionKey(simpleidpOptions.EncryptionKey);

                options.DisableAccessTokenEncryption();  // Disable encryption
                
                // Access tokens last one day and refresh tokens thirty, so a client must refresh
                // at least daily to stay signed in for up to a month.
                options.SetAccessTokenLifetime(TimeSpan.FromDays(1));
                options.SetRefreshTokenLifetime(TimeSpan.FromDays(30));

                options.AddSigningKey(simpleidpOptions.SigningKey);

                // Transport security is not enforced, so the endpoints also answer over plain
                // HTTP. Passthrough hands authorization and logout requests to the application's
                // own handlers after OpenIddict has validated them.
                options.UseAspNetCore()
                .DisableTransportSecurityRequirement()
                .EnableAuthorizationEndpointPassthrough()
                .EnableEndSessionEndpointPassthrough();

                // The standard scopes are registered first, then any configured resource-server
                // scopes. A scope that is not registered is rejected by the server.
                options.RegisterScopes("email", "profile", "roles", "role");
                var resourceServerScopes = simpleidpOptions.IdpSettings.GetResourceServerScopes();
                options.RegisterScopes(resourceServerScopes.ToArray());

                // Scope permissions stored on client records are not checked, so a client may
                // request any registered scope.
                options.IgnoreScopePermissions();

                options.SetIssuer(simpleidpOptions.IdpSettings.Issuer);

                // Tokens are protected with ASP.NET Core Data Protection, except access tokens,
                // which keep the default JWT format.
                options.UseDataProtection(options =>
                {
                    options.PreferDefaultAccessTokenFormat();
                });
            })
            .AddValidation(options =>
            {
                options.UseLocalServer();
                // Local validation accepts only tokens whose audience includes ResourceServerId,
                // which is the same id the worker registers as a confidential client.
                options.AddAudiences(simpleidpOptions.IdpSettings.ResourceServerId);
                /* need this for the userinfo endpoint */
                options.UseAspNetCore();
            });

        // The Identity sign-in cookie gets its own name and a three-day sliding lifetime. It
        // shares the path and security attributes with the scheme above, and its login and logout
        // redirects point into the auth prefix.
        builder.Services.ConfigureApplicationCookie(options =>
        {
            var cookieAttributes = builder.GetCommonCookieAttributes(simpleidpOptions);
            options.Cookie.Name = "bodhi-simpleidp-session";
            options.Cookie.HttpOnly = cookieAttributes.HttpOnly;
            options.Cookie.SecurePolicy = cookieAttributes.SecurePolicy;
            options.Cookie.SameSite = cookieAttributes.SameSite;
            options.Cookie.IsEssential = cookieAttributes.IsEssential;
            options.Cookie.Path = "/" + simpleidpOptions.IdpSettings.AuthPath;
            options.LoginPath = new PathString("/" + simpleidpOptions.IdpSettings.AuthPath + "/login");
            options.LogoutPath = new PathString("/" + simpleidpOptions.IdpSettings.AuthPath + "/logout");
            options.ExpireTimeSpan = TimeSpan.FromDays(3);
            options.SlidingExpiration = true;
        });
        
        // Maps Identity's claim types to OpenIddict's names, so principals created by Identity
        // already carry sub, name, role and email as OpenIddict expects.
        builder.Services.Configure<IdentityOptions>(options =>
        {
            options.ClaimsIdentity.UserIdClaimType = OpenIddictConstants.Claims.Subject;
            options.ClaimsIdentity.UserNameClaimType = OpenIddictConstants.Claims.Name;
            options.ClaimsIdentity.RoleClaimType = OpenIddictConstants.Claims.Role;
            options.ClaimsIdentity.EmailClaimType = OpenIddictConstants.Claims.Email;
        });
        
        // Seeds clients and scopes when the host starts. Because hosted services start after the
        // container is built, the database and managers are available by then.
        builder.Services.AddHostedService<RegisterSimpleIdentityComponentsWorker>();
        
        // Registered after AddIdentity, so resolving UserManager<ApplicationUser> yields
        // SimpleIdpUserManager, since the last registration for a service wins.
        builder.Services.AddScoped<UserManager<ApplicationUser>, SimpleIdpUserManager>();
        return builder;
    }

}
