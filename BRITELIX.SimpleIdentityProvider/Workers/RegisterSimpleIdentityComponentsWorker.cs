/*
 * Runs once at host startup to make sure the database exists and that OpenIddict holds the records
 * the server configuration relies on. It registers the public PKCE client built from the
 * configured callback URLs, a confidential client named after the resource server, and one scope
 * per configured resource-server scope. The client is rewritten when its stored redirect URIs
 * differ from the configured ones, while the resource-server client and scopes are only created
 * when they are missing. All work shares one async scope, so the scoped DbContext and managers
 * live until StartAsync returns.
 */
using BRITELIX.SimpleIdentityProvider.Model;
using BRITELIX.SimpleIdentityProvider.Options;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using OpenIddict.Abstractions;

namespace BRITELIX.SimpleIdentityProvider.Workers;
public class RegisterSimpleIdentityComponentsWorker : IHostedService
{
    private readonly IServiceProvider _serviceProvider;
    public RegisterSimpleIdentityComponentsWorker(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// The host awaits this before serving requests, so the seeding finishes before the first
    /// authorization request.
    /// </summary>
    public async Task StartAsync(CancellationToken cancellationToken)
    {
        // The options are taken from the root provider, while the scoped services below come from
        // the scope created next.
        var simpleidpOptions = _serviceProvider.GetRequiredService<SimpleIdentityProviderOptions>();
        await using var scope = _serviceProvider.CreateAsyncScope();

        // Creates the database and schema from the current model only when the database does not
        // exist yet. An existing database is left as it is.
        await scope.ServiceProvider.GetRequiredService<SimpleIdpDbContext>().Database.EnsureCreatedAsync();

        // Applications are registered before scopes, and both calls run inside the same scope that
        // the local functions capture.
        await RegisterApplicationsAsync();
        await RegisterScopesAsync();

        async Task RegisterApplicationsAsync()
        {
            var callbackUrls = simpleidpOptions.IdpSettings.GetCallbackUrls();
            var manager = scope.ServiceProvider.GetRequiredService<IOpenIddictApplicationManager>();
            
            // The lookup uses ClientId, so changing ClientId in configuration creates a new client
            // instead of updating the old one.
            var app = await manager.FindByClientIdAsync(simpleidpOptions.IdpSettings.ClientId);
            
            bool create = false, update = false;
            
            if(app == null)
            {
                create = true;
            }
            else
            {
                var redirectUris = await manager.GetRedirectUrisAsync(app);
                var postLogoutRedirectUris = await manager.GetPostLogoutRedirectUrisAsync(app);
                // The configured URLs are already distinct, so equal counts plus a union no larger
                // than the configured set means the stored and configured sets match exactly,
                // compared as exact strings. For example, configured {a,b} against stored {a,c}
                // gives equal counts but a union of three, so update is set.
                if(callbackUrls.Count() != redirectUris.Count() ||
                  callbackUrls.Count() != postLogoutRedirectUris.Count() ||
                  callbackUrls.Union(redirectUris).Distinct().Count() != callbackUrls.Count() ||
                  callbackUrls.Union(postLogoutRedirectUris).Distinct().Count() != callbackUrls.Count())
                {
                    update = true;
                }
            }
            if(create || update)
            {
                // The descriptor is built from scratch on both create and update, so an update
                // replaces every permission, requirement and URI stored on the client.
                var desc = new OpenIddictApplicationDescriptor
                {
                    ApplicationType = OpenIddictConstants.ApplicationTypes.Web,
                    ClientId = simpleidpOptions.IdpSettings.ClientId,
                    ClientType = OpenIddictConstants.ClientTypes.Public,
                    Permissions =
                    {
                        OpenIddictConstants.Permissions.Endpoints.Authorization,
                        OpenIddictConstants.Permissions.Endpoints.EndSession,
                        OpenIddictConstants.Permissions.Endpoints.Revocation,
                        OpenIddictConstants.Permissions.Endpoints.Token,
                        OpenIddictConstants.Permissions.GrantTypes.AuthorizationCode,
                        OpenIddictConstants.Permissions.GrantTypes.RefreshToken,
                        OpenIddictConstants.Permissions.ResponseTypes.Code,
                        OpenIddictConstants.Permissions.Scopes.Email,
                        OpenIddictConstants.Permissions.Scopes.Profile,
                        OpenIddictConstants.Permissions.Scopes.Roles,
                        OpenIddictConstants.Permissions.Prefixes.Scope + OpenIddictConstants.Claims.Role
                    },
                    Requirements =
                    {
                        OpenIddictConstants.Requirements.Features.ProofKeyForCodeExchange
                    }
                };
                var resourceServerScopes = simpleidpOptions.IdpSettings.GetResourceServerScopes();
                foreach (var resourceServerScope in resourceServerScopes)
                {
                    desc.Permissions.Add(OpenIddictConstants.Permissions.Prefixes.Scope + resourceServerScope);
                }
                // Each callback is allowed as both a login redirect and a post-logout redirect.
                // new Uri throws on a relative or malformed entry, which aborts startup.
                foreach (var callbackUrl in callbackUrls)
                {
                    var uri = new Uri(callbackUrl);
                    desc.RedirectUris.Add(uri);
                    desc.PostLogoutRedirectUris.Add(uri);
                }
                if(create)
                {
                    await manager.CreateAsync(desc);
                }
                else if(update)
                {
                    // app is non-null on this branch because update is only set when the lookup
                    // found a client.
                    await manager.UpdateAsync(app!, desc);
                }
            }

            // The resource-server client is only created when missing. An existing one keeps its
            // stored secret even if ClientSecret changes in configuration.
            var resourceServer = await manager.FindByClientIdAsync(simpleidpOptions.IdpSettings.ResourceServerId);
            if (resourceServer == null)
            {
                var resourceServerDesc = new OpenIddictApplicationDescriptor
                {
                    ApplicationType = OpenIddictConstants.ApplicationTypes.Web,
                    ClientType = OpenIddictConstants.ClientTypes.Confidential,
                    ClientSecret = simpleidpOptions.IdpSettings.ClientSecret,
                    ClientId = simpleidpOptions.IdpSettings.ResourceServerId
                };
                await manager.CreateAsync(resourceServerDesc);
            }
        }

        async Task RegisterScopesAsync()
        {
            var manager = scope.ServiceProvider.GetRequiredService<IOpenIddictScopeManager>();
            var scopes = simpleidpOptions.IdpSettings.GetResourceServerScopes();

            foreach(var resourceServerScope in scopes)
            {
                // Scopes that already exist are left unchanged, so their resource list is not
                // corrected if ResourceServerId changes later.
                var scopeExist = await manager.FindByNameAsync(resourceServerScope);
                if(scopeExist == null)
                {
                    var desc = new OpenIddictScopeDescriptor
                    {
                        Name = resourceServerScope,
                        Resources =
                        {
                            simpleidpOptions.IdpSettings.ResourceServerId
                        }
                    };
                    await manager.CreateAsync(desc);
                }
            }
        }
    }

    /// <summary>
    /// Nothing is held open after startup, so stopping has no work to do.
    /// </summary>
    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
