using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;

namespace BRITELIX.Utilities.Auth;

public static class AuthExtensions
{
    public static string? GetRole(this ClaimsPrincipal user)
    {
        return user.Claims.FirstOrDefault(claim => claim.Type == "role")?.Value?.ToLowerInvariant();
    }

    public static bool IsAdministrator(this ClaimsPrincipal user)
    {
        return user.IsInRole("administrator");
    }

    public static bool IsStandard(this ClaimsPrincipal user)
    {
        return user.IsInRole("standard");
    }

    public static IServiceCollection AddAuth(this IServiceCollection services, IConfiguration configuration)
    {
        // Setup authentication and authorization policies

        var authRequired = configuration["Auth:Required"] != "false";

        var authority = configuration["Auth:Authority"];
        var identityProviderUrl = configuration["Auth:IdentityProviderUrl"];
        var audience = configuration["Auth:Audience"];
        var scopes = (configuration["Auth:Scopes"]??"").Split(" ");

        if (authRequired)
        {
            services.AddAuthentication().AddJwtBearer(options =>
            {
                options.Authority = authority;
                options.RequireHttpsMetadata = !(authority??"").StartsWith("http://");
                options.Audience = audience;
                options.MapInboundClaims = false;
                if (!string.IsNullOrEmpty(identityProviderUrl))
                {
                    var configUrl = identityProviderUrl + "/.well-known/openid-configuration";
                    options.ConfigurationManager = new ConfigurationManager<OpenIdConnectConfiguration>(configUrl, new OpenIdConnectConfigurationRetriever(), new HttpDocumentRetriever { RequireHttps = !(configUrl??"").StartsWith("http://") });
                }
                options.TokenValidationParameters = new TokenValidationParameters
                {
                    RoleClaimType = "role",
                    NameClaimType = "name"
                };
                options.Events = new JwtBearerEvents
                {
                    OnTokenValidated = context =>
                    {
                        var fail = false;
                        if (context.Principal?.Identity is not ClaimsIdentity identity)
                        {
                            fail = true;
                        }
                        else
                        {
                            if (!context.Principal.IsAdministrator() && !context.Principal.IsStandard())
                            {
                                fail = true;
                            }
                            else
                            {
                                if (identity
                                    .Claims
                                    .Where(x => x.Type == "scope")
                                    .Select(x => x.Value.Split(" "))
                                    .SelectMany(x => x)
                                    .ToList()
                                    .Intersect(scopes)
                                    .Count() <= 0)
                                {
                                    fail = true;
                                }
                            }
                        }
                        if (fail)
                        {
                            context.Fail("forbidden");
                        }

                        return Task.CompletedTask;
                    }
                };
            });
        }

        services.AddAuthorization(options =>
        {
            // Policy to check whether a user is an administrator
            options.AddPolicy("Administrator", policy =>
            {
                policy.RequireAssertion(context => authRequired ? context.User.IsAdministrator() : true);
            });
            // Policy to check whether a user is standard
            options.AddPolicy("Standard", policy =>
            {
                policy.RequireAssertion(context => authRequired ? context.User.IsStandard() : true);
            });
            // Policy to check whether a user is an administrator or standard user
            options.AddPolicy("AdministratorOrStandard", policy =>
            {
                policy.RequireAssertion(context => authRequired ? context.User.IsAdministrator() || context.User.IsStandard() : true);
            });
        });

        return services;
    }
}
