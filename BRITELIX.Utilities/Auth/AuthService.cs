/*
 * Validates JWT bearer tokens against OpenID Connect discovery metadata and returns their claims.
 * The constructor reads the Auth settings, derives two issuer forms and the discovery URL, and
 * sets up a metadata manager that is created on first use. ClaimsFromJwtToken pulls the current
 * signing keys from that manager and validates issuer, audience and signature. If the only problem
 * is an issuer without a trailing slash, it validates again. It then adds an Expiry entry.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;
using System.Collections.Generic;

namespace BRITELIX.Utilities.Auth
{
    public class AuthService : IAuthService
    {
        private readonly bool authRequired;
        private readonly string authority;
        private readonly string identityProviderUrl;
        /// <summary>
        /// Item1 is scheme plus host (with port if non-default) and a trailing slash; Item2 is the
        /// same without the slash. Any path in the authority is dropped.
        /// </summary>
        private readonly (string, string) issuer;
        private readonly string discoveryEndpoint;
        private readonly string audience;
        private readonly string[] scopes;

        private readonly Lazy<ConfigurationManager<OpenIdConnectConfiguration>> configurationManager;

        public AuthService(IConfiguration configuration, IHostEnvironment env)
        {
            if (env.IsDevelopment())
            {
                // Only the exact value "false" turns auth off, and only in development; a missing
                // or other value keeps it required.
                authRequired = configuration["Auth:Required"] != "false";
            } else
            {
                authRequired = true;
            }
            authority = configuration["Auth:Authority"] ?? "";
            identityProviderUrl = configuration["Auth:IdentityProviderUrl"] ?? "";
            audience = configuration["Auth:Audience"];
            scopes = (configuration["Auth:Scopes"] ?? "").Split(" ");
            // An empty or missing Auth:Authority makes this throw, so construction fails without
            // it.
            var authorityUrl = new Uri(authority);
            issuer = (authorityUrl.Scheme + "://" + authorityUrl.Authority + "/", authorityUrl.Scheme + "://" + authorityUrl.Authority);
            // A set IdentityProviderUrl takes precedence over the authority as the metadata host.
            discoveryEndpoint = (string.IsNullOrEmpty(identityProviderUrl) ? authority : identityProviderUrl) + "/.well-known/openid-configuration";
            configurationManager = new Lazy<ConfigurationManager<OpenIdConnectConfiguration>> (() =>
            {
                return new ConfigurationManager<OpenIdConnectConfiguration>(discoveryEndpoint, new OpenIdConnectConfigurationRetriever(), new HttpDocumentRetriever
                {
                    RequireHttps = !(discoveryEndpoint ?? "").StartsWith("http://")
                });
            });
        }
        public bool AuthIsRequired => authRequired;

        public async Task<IDictionary<string, object>> ClaimsFromJwtToken(string jwtToken)
        {
            // The manager caches metadata and refreshes it over time, so each call sees the
            // current signing keys.
            var config = await configurationManager.Value.GetConfigurationAsync(CancellationToken.None);
            var handler = new JsonWebTokenHandler();

            var validationParameters = new TokenValidationParameters
            {
                ValidIssuer = issuer.Item1,
                ValidateIssuer = true,

                ValidAudience = audience,
                ValidateAudience = true,

                // This line right here is pretty important as I noticed that the signing keys can change between requests.
                IssuerSigningKeys = config.SigningKeys,
            };

            var result = await handler.ValidateTokenAsync(jwtToken, validationParameters);

            if (!result.IsValid)
            {
                // The retry happens only when the failure is an issuer mismatch and the token's
                // issuer is exactly the no-slash form.
                if ((result.Exception as SecurityTokenInvalidIssuerException)?.InvalidIssuer == issuer.Item2)
                {
                    validationParameters.ValidIssuer = issuer.Item2;

                    // Validate it again with the new Issuer
                    result = await handler.ValidateTokenAsync(jwtToken, validationParameters);
                }

                if (!result.IsValid)
                {
                    // Any other failure is rethrown as the handler's validation exception.
                    throw result.Exception;
                }
            }
            var claims = result.Claims;
            // A token without an exp claim throws here. The value is seconds since the Unix epoch.
            double expirySeconds = double.Parse(claims["exp"].ToString());
            // The 30-second allowance shifts Expiry later, e.g. exp 1000 gives epoch plus 1030
            // seconds.
            expirySeconds += 30;

            claims["Expiry"] = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(expirySeconds);

            return claims;
        }
    }
}
