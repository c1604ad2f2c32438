/*
 * Hosts an embedded OpenID Connect identity provider inside an ASP.NET Core app. It serves page
 * assets as static files and maps minimal-API endpoints for login, authorize, logout and
 * change-password under a configurable base path. Each GET page records a pending interaction in a
 * shared static dictionary, keyed by kind and by the user id from a cookie that the authorize
 * endpoint issues. The entry holds a fresh GUID and the original query or URL. The matching POST
 * to /interaction/{uid}/... takes that entry out, compares the uid, and only then acts, so the GET
 * must come first. Redirect targets are checked against the configured callback URLs, and a local
 * Redirect helper handles most rejections.
 */
using System.Collections.Immutable;
using System.Net.Mime;
using System.Security.Claims;
using System.Text;
using System.Web;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Connections;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.FileProviders;
using Microsoft.IdentityModel.Tokens;
using OpenIddict.Abstractions;
using OpenIddict.Server.AspNetCore;
using BRITELIX.SimpleIdentityProvider.Helpers;
using BRITELIX.SimpleIdentityProvider.Model;
using BRITELIX.SimpleIdentityProvider.Options;
using Microsoft.AspNetCore.StaticFiles;
using static OpenIddict.Abstractions.OpenIddictConstants;

namespace BRITELIX.SimpleIdentityProvider.Server;

public static class UseServerExtensions
{
    /// <summary>
    /// Root folder for the EJS templates and page assets, under the application's base directory.
    /// Both the static file middleware and every template render read from here, so the two always
    /// use the same files.
    /// </summary>
    internal static string simpleIdpFilesPath = Path.Combine(AppContext.BaseDirectory, "wwwroot", "simpleidp");
    /// <summary>
    /// Shared by all requests and users for the life of the process. Keys take the form
    /// "login-{userId}", "logout-{userId}" or "change-password-{userId}". Each value holds a GUID
    /// uid and the saved query string or URL. Only one pending interaction per kind and user can
    /// exist. Entries live in memory only, so a restart drops all of them.
    /// </summary>
    internal static IDictionary<string, (string, string)> interactionsStore = new System.Collections.Concurrent.ConcurrentDictionary<string, (string, string)>();
    
    /// <summary>
    /// Builds the items dictionary for AuthenticationProperties from key/value pairs. It uses
    /// Dictionary.Add, so a repeated key throws ArgumentException. The single caller passes two
    /// distinct keys, error and error description.
    /// </summary>
    internal static IDictionary<string, string> QueryDictionary((string, string)[] keysAndValues)
    {
        var dict = new Dictionary<string, string>();
        keysAndValues.ToList().ForEach(kv => dict.Add(kv.Item1, kv.Item2));

        return dict;
    }
    
    /// <summary>
    /// Method to apply middleware for embedded identity server
    /// </summary>
    public static IApplicationBuilder UseSimpleIdentityProvider(this WebApplication app, SimpleIdentityProviderOptions simpleidpOptions)
    {
        // A WebApplication is both an IApplicationBuilder and an IEndpointRouteBuilder, so the
        // same object feeds the static-file middleware and the endpoint mappings.
        UseSimpleIdentityProviderStaticFiles(app, simpleidpOptions);

        UseSimpleIdentityProviderRouting(app, simpleidpOptions);
        
        return app;  
    }

    /// <summary>
    /// Method to apply middleware for embedded identity provider static files
    /// </summary>
    public static IApplicationBuilder UseSimpleIdentityProviderStaticFiles(this IApplicationBuilder app, SimpleIdentityProviderOptions simpleidpOptions)
    {
        // https://stackoverflow.com/a/39233376
        var fileExtensionContentTypeProvider = new FileExtensionContentTypeProvider();
        // The static file middleware does not serve extensions that its provider cannot map to a
        // content type. Registering .avif here lets those images be served with this type.
        fileExtensionContentTypeProvider.Mappings[".avif"] = "image/avif";
        
        // Files are exposed under /{AuthPath}, the same prefix as the route group. For example,
        // AuthPath "auth" serves wwwroot/simpleidp/x.css at /auth/x.css.
        app.UseStaticFiles(new StaticFileOptions
        {
            ContentTypeProvider = fileExtensionContentTypeProvider,
            FileProvider = new PhysicalFileProvider(simpleIdpFilesPath),
            RequestPath = $"/{simpleidpOptions.IdpSettings.AuthPath}"
        });
        
        return app;
    }

    /// <summary>
    /// Method to apply middleware for embedded identity provider routes
    /// </summary>
    public static IEndpointRouteBuilder UseSimpleIdentityProviderRouting(this IEndpointRouteBuilder app, SimpleIdentityProviderOptions simpleidpOptions)
    {
        // Checks the options up front, because the route handlers and the Redirect helper
        // dereference IdpSettings and PageStrings without further null checks. The exception
        // message is only the member name, for example "IdpSettings".
        if (simpleidpOptions == null)
        {
            throw new ArgumentException(nameof(simpleidpOptions));
        }

        if (simpleidpOptions.IdpSettings == null)
        {
            throw new ArgumentException(nameof(simpleidpOptions.IdpSettings));
        }
        if (simpleidpOptions.PageStrings == null)
        {
            throw new ArgumentException(nameof(simpleidpOptions.PageStrings));
        }

        // Mapped outside the group, so it matches /Account/{one segment} at the app root. It
        // answers any of these verbs with 200 and a plain text hint, and never redirects.
        app.MapMethods("Account/{url}", new List<string>
        {
            HttpMethods.Get,
            HttpMethods.Post,
            HttpMethods.Put,
            HttpMethods.Patch,
            HttpMethods.Options
        }, (string url) => Results.Ok(url + ", please reopen the applicaton"));

        // Every route mapped on this group is relative to AuthPath. For example, "login" becomes
        // /{AuthPath}/login.
        var group = app.MapGroup(simpleidpOptions.IdpSettings.AuthPath);

        //
        // account
        //
        group.MapMethods("login", new List<string>
            {
                HttpMethods.Get
            }, async (HttpContext context, SimpleIdentityProviderOptions simpleidpOptions) =>
        {
            // The user id cookie comes from the authorize endpoint. Without it, or without its
            // user id claim, no interaction can be keyed, so the request is handed to Redirect.
            var authenticateResult = await context.AuthenticateAsync(SimpleIdentityProviderSchemas.CookieAuthenticationScheme);
            
            if (authenticateResult is not
                {
                    Succeeded: true,
                    Principal: not null
                } || !authenticateResult.Principal.HasClaim(c => c.Type == SimpleIdentityProviderConstants.Claims.USER_ID))
            {
                return Redirect(context);
            }
            
            var userId = authenticateResult.Principal.GetClaim(SimpleIdentityProviderConstants.Claims.USER_ID);

            if (string.IsNullOrEmpty(context.Request.QueryString.Value))
            {
                return Redirect(context);
            }

            // A non-empty QueryString.Value starts with '?', so Substring(1) leaves the bare
            // query. This bare form is what gets stored and later reparsed by the POST handler.
            var queryString = context.Request.QueryString.Value!.Substring(1);
            if (string.IsNullOrEmpty(queryString))
            {
                return Redirect(context);
            }

            var query = QueryHelpers.ParseQuery(queryString);
            if (!query.ContainsKey(SimpleIdentityProviderConstants.Parameters.RETURN_URL))
            {
                return Redirect(context);
            }

            var returnUrl = query[SimpleIdentityProviderConstants.Parameters.RETURN_URL];
            if (CollectionUtilities.IsNullOrEmpty(returnUrl))
            {
                return Redirect(context);
            }

            var innerquery = QueryHelpers.ParseQuery(returnUrl.ToString().Split("?")[1]);
            if (innerquery.ContainsKey(SimpleIdentityProviderConstants.Parameters.REDIRECT_URI) == false)
            {
                return Redirect(context);
            }
        

            var redirect_uri = innerquery[SimpleIdentityProviderConstants.Parameters.REDIRECT_URI];
            if (CollectionUtilities.IsNullOrEmpty(redirect_uri))
            {
                return Redirect(context);
            }

            redirect_uri = redirect_uri.ToString().TrimEnd('/');
            if (CollectionUtilities.IsNullOrEmpty(redirect_uri))
            {
                return Redirect(context);
            }

            var callbackUrls = simpleidpOptions.IdpSettings.GetCallbackUrls();
            var callbackUrl = callbackUrls.FirstOrDefault(uri => uri == redirect_uri);
            if (callbackUrl == null)
            {
                return Redirect(context);
            }

            // The POST handler sets this flag when it sends the user back after a failed sign-in.
            // The page then shows the invalid-credentials text.
            var invalidCredentials = query.ContainsKey("invalid_credentials") && query["invalid_credentials"] == "true";

            var interactionsKey = $"login-{userId}";
            // IDictionary.Add throws if the key already exists, so any older pending login for
            // this user is removed first. Reopening the page therefore replaces the interaction
            // and invalidates the old uid.
            interactionsStore.Remove(interactionsKey);

            var uid = Guid.NewGuid().ToString();
            // The uid is rendered into the page and must come back in the form's route. The query
            // saved alongside it carries the return URL for the POST.
            interactionsStore.Add(interactionsKey, (uid, queryString));

            var templateFilePath = Path.Combine(simpleIdpFilesPath, "sign-in.ejs");
            // The template sees every page string, plus these per-page values. The tab title,
            // header and error text differ per page, so they are added under shared names the
            // template can use.
            var pageValues = Tools.ConvertPocoToDictionary(simpleidpOptions.PageStrings);
            pageValues.Add("uid", uid);
            pageValues.Add("embeddedAuthPath", simpleidpOptions.IdpSettings.AuthPath);
            pageValues.Add("tabTitle", simpleidpOptions.PageStrings.tabTitleSignIn);
            pageValues.Add("header", simpleidpOptions.PageStrings.headerSignIn);
            if (invalidCredentials)
            {
                pageValues.Add("invalidCredentials", simpleidpOptions.PageStrings.invalidCredentials1);
            }
            else
            {
                pageValues.Add("invalidCredentials", "");
            }
            // Variant 1 labels are used when the settings require a password for standard users,
            // and variant 2 otherwise. The same choice governs the empty-password check in the
            // POST handler.
            pageValues.Add("password", simpleidpOptions.IdpSettings.StandardUserPasswordRequired ? simpleidpOptions.PageStrings.password1 : simpleidpOptions.PageStrings.password2);
            pageValues.Add("passwordIsRequired", simpleidpOptions.IdpSettings.StandardUserPasswordRequired ? simpleidpOptions.PageStrings.passwordIsRequired1 : simpleidpOptions.PageStrings.passwordIsRequired2);
            pageValues.Add("passwordPlaceholder", simpleidpOptions.IdpSettings.StandardUserPasswordRequired ? simpleidpOptions.PageStrings.passwordPlaceholder1 : simpleidpOptions.PageStrings.passwordPlaceholder2);
            
            var content = EjsTemplateHelper.RenderEjs(templateFilePath, pageValues);
            
            // The rendered HTML is returned as a byte file result with an explicit UTF-8 content
            // type, rather than as a string result.
            return TypedResults.File(Encoding.UTF8.GetBytes(content), "text/html; charset=utf-8");
        });

        // Receives the sign-in form. The {uid} segment must equal the uid stored by the last GET
        // login for the same user id cookie.
        group.MapMethods("/interaction/{uid}/login", new List<string>
        {
            HttpMethods.Post
        }, async (HttpContext context, SignInManager<ApplicationUser> signInManager, SimpleIdentityProviderOptions simpleidpOptions) =>
        {
            var authenticateResult = await context.AuthenticateAsync(SimpleIdentityProviderSchemas.CookieAuthenticationScheme);
            
            if (authenticateResult is not
                {
                    Succeeded: true,
                    Principal: not null
                } || !authenticateResult.Principal.HasClaim(c => c.Type == SimpleIdentityProviderConstants.Claims.USER_ID))
            {
                return Redirect(context);
            }
            var userId = authenticateResult.Principal.GetClaim(SimpleIdentityProviderConstants.Claims.USER_ID);

            var interactionsKey = $"login-{userId}";
            if (string.IsNullOrEmpty(userId) || !interactionsStore.ContainsKey(interactionsKey))
            {
                return Redirect(context);
            }

            // The entry is read and then removed before any check runs, so each uid works for one
            // POST only. Any later failure needs a fresh GET login to get a new uid.
            var queryString = interactionsStore[interactionsKey].Item2;
            
            var uid = interactionsStore[interactionsKey].Item1;
            interactionsStore.Remove(interactionsKey);

            context.Request.RouteValues.TryGetValue("uid", out var uid_p);

            var uid_string = uid_p?.ToString();

            if (string.IsNullOrEmpty(uid_string))
            {
                return Redirect(context);
            }
            
            // The stored query was already validated by the GET handler, but the return URL and
            // redirect_uri are parsed and checked again here before they are used.
            var query = QueryHelpers.ParseQuery(queryString)!;
            var returnUrl = query[SimpleIdentityProviderConstants.Parameters.RETURN_URL];

            if (CollectionUtilities.IsNullOrEmpty(returnUrl))
            {
                return Redirect(context);
            }

            var innerquery = QueryHelpers.ParseQuery(returnUrl.ToString().Split("?")[1]);
            var redirect_uri = innerquery[SimpleIdentityProviderConstants.Parameters.REDIRECT_URI];
            if (CollectionUtilities.IsNullOrEmpty(redirect_uri))
            {
                return Redirect(context);
            }

            redirect_uri = redirect_uri.ToString().TrimEnd('/');
            if (CollectionUtilities.IsNullOrEmpty(redirect_uri))
            {
                return Redirect(context);
            }

            var callbackUrls = simpleidpOptions.IdpSettings.GetCallbackUrls();
            var callbackUrl = callbackUrls.FirstOrDefault(uri => uri == redirect_uri);
            if (callbackUrl == null)
            {
                return Redirect(context);
            }

            // A wrong uid sends the browser back to the validated client callback without signing
            // in. This check comes after callback validation, so even this path only leads to an
            // allowed URL.
            if (uid_string != uid)
            {
                return Results.Redirect(redirect_uri);
            }

            // This URL points back to the GET login page with the original return URL re-encoded
            // and the error flag set. For example, with AuthPath "auth" it is
            // /auth/login?{return-url parameter}=...&invalid_credentials=true. That GET creates a
            // new interaction.
            var invalidCredentialsUrl = $"/{simpleidpOptions.IdpSettings.AuthPath}/login?{ SimpleIdentityProviderConstants.Parameters.RETURN_URL}={HttpUtility.UrlEncode(returnUrl)}&invalid_credentials=true";

            // Both values are trimmed. An empty username is always rejected, while an empty
            // password is accepted here when StandardUserPasswordRequired is false.
            var _userName = context.Request.Form["username"].ToString().Trim();
            var _password = context.Request.Form["password"].ToString().Trim();

            if (CollectionUtilities.IsNullOrEmpty(_userName) || (simpleidpOptions.IdpSettings.StandardUserPasswordRequired && CollectionUtilities.IsNullOrEmpty(_password)))
            {
                return Results.Redirect(invalidCredentialsUrl);
            }

            // isPersistent true keeps the sign-in across browser sessions. lockoutOnFailure false
            // means failed attempts do not count toward account lockout.
            var signInResult = await signInManager.PasswordSignInAsync(_userName, _password, true, lockoutOnFailure: false);
            if (!signInResult.Succeeded)
            {
                return Results.Redirect(invalidCredentialsUrl);
            }

            if (!string.IsNullOrEmpty(simpleidpOptions.LanguageSettings?.currentLanguage))
            {
                var uriBuilder = new UriBuilder(redirect_uri);
                var queryParams = QueryHelpers.ParseQuery(uriBuilder.Query).ToDictionary(k => k.Key, v => v.Value.ToString());
                queryParams[SimpleIdentityProviderConstants.Parameters.LANG] = simpleidpOptions.LanguageSettings.currentLanguage;
                uriBuilder.Query = QueryString.Create(queryParams).ToString();
                redirect_uri = uriBuilder.ToString();
            }

            // A successful sign-in goes straight to the client's validated callback, not back to
            // the stored return URL.
            return Results.Redirect(redirect_uri);
        });

        //
        // authorize
        //
        group.MapMethods("authorize", new List<string>
        {
            HttpMethods.Get,
            HttpMethods.Post
        }, async (HttpContext context, SimpleIdentityProviderOptions simpleidpOptions, IOpenIddictApplicationManager applicationManager, IOpenIddictAuthorizationManager authorizationManager, IOpenIddictScopeManager scopeManager, 
        SignInManager<ApplicationUser> signInManager, UserManager<ApplicationUser> userManager) =>
        {
            // A null result means the request is not an OpenIddict authorization request. It is
            // treated like any other rejection and handed to Redirect.
            var request = context.GetOpenIddictServerRequest();
            if (request == null)
            {
                return Redirect(context);
            }

            // Only the single client id from the settings is served. Every other client id gets
            // invalid_client through the OpenIddict scheme.
            if (request.ClientId != simpleidpOptions.IdpSettings.ClientId)
            {
                return TypedResults.Forbid(
                    authenticationSchemes: [OpenIddictServerAspNetCoreDefaults.AuthenticationScheme],
                    properties: new AuthenticationProperties(new Dictionary<string, string?>
                    {
                        [OpenIddictServerAspNetCoreConstants.Properties.Error] = Errors.InvalidClient,
                        [OpenIddictServerAspNetCoreConstants.Properties.ErrorDescription] = "wrong client application",
                    }));
            }

            // When Audiences is null, the comparison is null == false, which is false, so the
            // request passes. Only an audience list that is present and lacks ResourceServerId is
            // rejected.
            if (request.Audiences?.Contains(simpleidpOptions.IdpSettings.ResourceServerId) == false)
            {
                return TypedResults.Forbid(
                    authenticationSchemes: [OpenIddictServerAspNetCoreDefaults.AuthenticationScheme],
                    properties: new AuthenticationProperties(new Dictionary<string, string?>
                    {
                        [OpenIddictServerAspNetCoreConstants.Properties.Error] = Errors.InvalidRequest,
                        [OpenIddictServerAspNetCoreConstants.Properties.ErrorDescription] = "wrong audience",
                    }));
            }

            // Retrieve the user principal stored in the authentication cookie.
            var result_cookie = await context.AuthenticateAsync(SimpleIdentityProviderSchemas.CookieAuthenticationScheme); 

            // If no such cookie exists yet, issue one carrying a newly generated user id.
            if (result_cookie is not
                {
                    // This branch runs on the first visit. The cookie is written to the response,
                    // so later requests, such as the login pages, can read the user id that keys
                    // the interaction store.
                    Succeeded: true,
                    Principal: not null
                })
            {
                // The user id is a random GUID and is not tied to any account. IsPersistent lets
                // it survive browser restarts.
                var uid = Guid.NewGuid().ToString();
                await context.SignInAsync(
                    SimpleIdentityProviderSchemas.CookieAuthenticationScheme,
                    principal: new ClaimsPrincipal(new ClaimsIdentity(new List<System.Security.Claims.Claim>()
                    {
                        new(SimpleIdentityProviderConstants.Claims.USER_ID, uid)
                    }, SimpleIdentityProviderSchemas.CookieAuthenticationScheme)),
                    new AuthenticationProperties
                    {
                        IsPersistent = true
                    });
            }

            // If there is no session, a new login was requested or the session is older than max_age,
            // the user agent is challenged again.
            var authenticateResult = await context.AuthenticateAsync(SimpleIdentityProviderSchemas.AppSession);
            // Re-authentication is needed when the app session is missing, prompt=login was sent,
            // or max_age has passed. For example, max_age=300 with a session issued 600 seconds
            // ago gives 600 > 300, so the user is challenged again.
            if (authenticateResult is not
                {
                    Succeeded: true,
                    Principal: not null
                }
                || request.HasPromptValue(PromptValues.Login)
                || (request.MaxAge is not null && authenticateResult.Properties?.IssuedUtc is not null &&
                    DateTimeOffset.UtcNow - authenticateResult.Properties.IssuedUtc > TimeSpan.FromSeconds(request.MaxAge.Value)))
            {
                // prompt=none forbids any user interaction, so the client gets login_required
                // instead of a challenge.
                if (request.HasPromptValue(PromptValues.None))
                {
                    // Return an error to the client application.
                    return TypedResults.Forbid(
                        authenticationSchemes: [OpenIddictServerAspNetCoreDefaults.AuthenticationScheme],
                        properties: new AuthenticationProperties(new Dictionary<string, string?>
                        {
                            [OpenIddictServerAspNetCoreConstants.Properties.Error] = Errors.LoginRequired,
                            [OpenIddictServerAspNetCoreConstants.Properties.ErrorDescription] = "The user is not logged in.",
                        }));
                }

                // To avoid endless login -> authorization redirects, the prompt=login flag
                // is removed from the authorization request payload before redirecting the user.
                var prompt = string.Join(" ", request.GetPromptValues().Remove(PromptValues.Login));

                // Parameters come from the form for POST requests and from the query for GET
                // requests, with prompt removed. The reduced prompt value is then appended again,
                // even when it is empty. For example, "login consent" becomes "consent".
                List<KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues>>? parameters = context.Request.HasFormContentType ?
                    [.. context.Request.Form.Where(parameter => parameter.Key != Parameters.Prompt)] :
                    [.. context.Request.Query.Where(parameter => parameter.Key != Parameters.Prompt)];

                parameters.Add(new KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues>(Parameters.Prompt, new Microsoft.Extensions.Primitives.StringValues(prompt)));

                // Challenging without a named scheme uses the app's default challenge scheme. Its
                // RedirectUri points back to this same authorize URL, so the flow resumes here
                // after login.
                return TypedResults.Challenge(
                    new AuthenticationProperties
                    {
                        RedirectUri = context.Request.PathBase + context.Request.Path +
                                QueryString.Create(parameters)
                    }
                    );
            }

            // Retrieve the profile of the logged in user.
            var user = new ApplicationUser()
            {
                Id = Tools.ComputeSha256HashAsHex(authenticateResult.Principal.GetClaim(SimpleIdentityProviderConstants.Claims.USERNAME) ?? ""),
                UserName = authenticateResult.Principal.GetClaim(SimpleIdentityProviderConstants.Claims.USERNAME),
                UserType = (authenticateResult.Principal.GetClaim(SimpleIdentityProviderConstants.Claims.ROLE) == SimpleIdentityProviderConstants.DefaultRoles.ADMINISTRATOR) ? UserType.Administrator : UserType.Standard
            };

            // Retrieve the application details from the database.
            var application = await applicationManager.FindByClientIdAsync(request.ClientId!) ??
                    throw new InvalidOperationException("Details concerning the calling client application cannot be found.");

            // The name and role claim types set here make Identity.Name and IsInRole read the
            // custom username and role claims.
            var identity = new ClaimsIdentity(authenticationType: TokenValidationParameters.DefaultAuthenticationType,
                nameType: SimpleIdentityProviderConstants.Claims.USERNAME,
                roleType: SimpleIdentityProviderConstants.Claims.ROLE);

            // Add the claims that will be persisted in the tokens.
            identity.SetClaim(SimpleIdentityProviderConstants.Claims.SUBJECT, await userManager.GetUserIdAsync(user));

            // Each optional claim is added only when its scope was requested. Roles accept either
            // the standard roles scope or a scope named like the role claim type, and
            // GetDestinations mirrors that pair.
            if (request.GetScopes().Contains(Scopes.Profile))
            {
                identity.SetClaim(SimpleIdentityProviderConstants.Claims.NAME, await userManager.GetUserNameAsync(user));
            }
            if (request.GetScopes().Contains(Scopes.Email))
            {
                identity.SetClaim(SimpleIdentityProviderConstants.Claims.EMAIL, await userManager.GetEmailAsync(user));
            }
            if (request.GetScopes().Contains(Scopes.Roles) || request.GetScopes().Contains(SimpleIdentityProviderConstants.Claims.ROLE))
            {
                identity.SetClaims(SimpleIdentityProviderConstants.Claims.ROLE, (await userManager.GetRolesAsync(user)).ToImmutableArray());
            }

            // The granted scopes match the requested ones.
            identity.SetScopes(request.GetScopes());
            // The resources are those linked to the granted scopes in OpenIddict's scope store.
            // They become the token audiences.
            identity.SetResources(await scopeManager.ListResourcesAsync(identity.GetScopes()).ToListAsync());
            
            // Every claim gets its token destinations from GetDestinations. Without a destination,
            // OpenIddict leaves a claim out of the tokens.
            identity.SetDestinations(GetDestinations);

            // Signing in with the OpenIddict server scheme makes OpenIddict build and send the
            // authorization response to the client.
            return TypedResults.SignIn(new ClaimsPrincipal(identity), properties: new AuthenticationProperties(), authenticationScheme: OpenIddictServerAspNetCoreDefaults.AuthenticationScheme);
        });
        
        //
        // account
        //
        group.MapMethods("logout", new List<string>
            {
                HttpMethods.Get
            }, async (HttpContext context, SignInManager<ApplicationUser> signInManager) =>
            {
                // The checks match GET login, but they look for the post-logout redirect parameter
                // directly in this URL's query, not inside a return URL.
                var authenticateResult = await context.AuthenticateAsync(SimpleIdentityProviderSchemas.CookieAuthenticationScheme);

                if (authenticateResult is not
                    {
                        Succeeded: true,
                        Principal: not null
                    } || !authenticateResult.Principal.HasClaim(c => c.Type == SimpleIdentityProviderConstants.Claims.USER_ID))
                {
                    return Redirect(context);
                }

                var userId = authenticateResult.Principal.GetClaim(SimpleIdentityProviderConstants.Claims.USER_ID);

                if (string.IsNullOrEmpty(context.Request.QueryString.Value))
                {
                    return Redirect(context);
                }

                var queryString = context.Request.QueryString.Value!.Substring(1);
                if (string.IsNullOrEmpty(queryString))
                {
                    return Redirect(context);
                }

                var query = QueryHelpers.ParseQuery(queryString);
                if (!query.ContainsKey(SimpleIdentityProviderConstants.Parameters.LOGOUT_REDIRECT_URI))
                {
                    return Redirect(context);
                }

                var post_logout_redirect_uri = query[SimpleIdentityProviderConstants.Parameters.LOGOUT_REDIRECT_URI];
                if (CollectionUtilities.IsNullOrEmpty(post_logout_redirect_uri))
                {
                    return Redirect(context);
                }

                post_logout_redirect_uri = post_logout_redirect_uri.ToString().TrimEnd('/');
                if (CollectionUtilities.IsNullOrEmpty(post_logout_redirect_uri))
                {
                    return Redirect(context);
                }

                var callbackUrls = simpleidpOptions.IdpSettings.GetCallbackUrls();
                var callbackUrl = callbackUrls.FirstOrDefault(uri => uri == post_logout_redirect_uri);
                if (callbackUrl == null)
                {
                    return Redirect(context);
                }

                // The setting turns confirmation on only when it is exactly "true". When the
                // logout confirmation parameter is present, its value overrides the setting for
                // this request.
                var logOutConfirmation = simpleidpOptions.IdpSettings.UseLogoutConfirmation == "true";
                if (query.ContainsKey(SimpleIdentityProviderConstants.Parameters.LOGOUT_CONFIRMATION))
                {
                    logOutConfirmation = query[SimpleIdentityProviderConstants.Parameters.LOGOUT_CONFIRMATION] == "true";
                }

                if (!logOutConfirmation)
                {
                    // Without confirmation, the user is signed out through SignInManager and sent
                    // straight to the validated callback.
                    await signInManager.SignOutAsync();
                    return Results.Redirect(post_logout_redirect_uri);
                }

                var interactionsKey = $"logout-{userId}";
                interactionsStore.Remove(interactionsKey);

                var uid = Guid.NewGuid().ToString();
                // Unlike login, the full encoded URL is stored here, not just the query. The POST
                // handler therefore splits on '?' to recover the parameters.
                interactionsStore.Add(interactionsKey, (uid, context.Request.GetEncodedUrl()));

                var templateFilePath = Path.Combine(simpleIdpFilesPath, "sign-out-confirm.ejs");
                
                var pageValues = Tools.ConvertPocoToDictionary(simpleidpOptions.PageStrings);
                pageValues.Add("uid", uid);
                pageValues.Add("embeddedAuthPath", simpleidpOptions.IdpSettings.AuthPath);
                pageValues.Add("tabTitle", simpleidpOptions.PageStrings.tabTitleSignOut);
                pageValues.Add("header", simpleidpOptions.PageStrings.headerSignOut);

                var content = EjsTemplateHelper.RenderEjs(templateFilePath, pageValues);

                return TypedResults.File(Encoding.UTF8.GetBytes(content), "text/html; charset=utf-8");
            });

        // Receives the confirmation form from the sign-out page. The {uid} segment must match the
        // stored logout interaction of the same user id cookie.
        group.MapMethods("/interaction/{uid}/logout", new List<string>
            {
                HttpMethods.Post
            }, async (HttpContext context, SignInManager<ApplicationUser> signInManager) =>
            {
                var authenticateResult = await context.AuthenticateAsync(SimpleIdentityProviderSchemas.CookieAuthenticationScheme);

                if (authenticateResult is not
                    {
                        Succeeded: true,
                        Principal: not null
                    } || !authenticateResult.Principal.HasClaim(c => c.Type == SimpleIdentityProviderConstants.Claims.USER_ID))
                {
                    return Redirect(context);
                }
                var userId = authenticateResult.Principal.GetClaim(SimpleIdentityProviderConstants.Claims.USER_ID);

                var interactionsKey = $"logout-{userId}";
                if (string.IsNullOrEmpty(userId) || !interactionsStore.ContainsKey(interactionsKey))
                {
                    return Redirect(context);
                }

                var queryString = interactionsStore[interactionsKey].Item2;

                var uid = interactionsStore[interactionsKey].Item1;
                // Removed before any check runs, so the uid is single-use, as in the login POST.
                interactionsStore.Remove(interactionsKey);

                context.Request.RouteValues.TryGetValue("uid", out var uid_p);

                var uid_string = uid_p?.ToString();

                if (string.IsNullOrEmpty(uid_string))
                {
                    return Redirect(context);
                }

                // Parses the text after the first '?' of the URL saved by GET logout. That URL
                // held the post-logout redirect parameter, so the check below normally passes.
                var query = QueryHelpers.ParseQuery(queryString.ToString().Split("?")[1]);
                if (!query.ContainsKey(SimpleIdentityProviderConstants.Parameters.LOGOUT_REDIRECT_URI))
                {
                    return Redirect(context);
                }

                var post_logout_redirect_uri = query[SimpleIdentityProviderConstants.Parameters.LOGOUT_REDIRECT_URI];
                if (CollectionUtilities.IsNullOrEmpty(post_logout_redirect_uri))
                {
                    return Redirect(context);
                }

                post_logout_redirect_uri = post_logout_redirect_uri.ToString().TrimEnd('/');
                if (CollectionUtilities.IsNullOrEmpty(post_logout_redirect_uri))
                {
                    return Redirect(context);
                }
                // A mismatched uid returns to the callback without signing out.
                if (uid_string != uid)
                {
                    return Results.Redirect(post_logout_redirect_uri);
                }

                // Only a logout-btn value of "confirmed" signs the user out. Any other submission,
                // such as a cancel button, just redirects, and the user stays signed in.
                if (context.Request.Form.ContainsKey("logout-btn") && context.Request.Form["logout-btn"] == "confirmed")
                {
                    await signInManager.SignOutAsync();
                }

                return Results.Redirect(post_logout_redirect_uri);
            });
        
        // Renders the administrator password form. It uses the captured options argument, since
        // this handler has no options parameter of its own.
        group.MapMethods("change-password", new List<string>
        {
            HttpMethods.Get
        }, async (HttpContext context, UserManager<ApplicationUser> userManager) =>
        {
            var authenticateResult = await context.AuthenticateAsync(SimpleIdentityProviderSchemas.CookieAuthenticationScheme);
            
            if (authenticateResult is not
                {
                    Succeeded: true,
                    Principal: not null
                } || !authenticateResult.Principal.HasClaim(c => c.Type == SimpleIdentityProviderConstants.Claims.USER_ID))
            {
                return Redirect(context);
            }
            
            var userId = authenticateResult.Principal.GetClaim(SimpleIdentityProviderConstants.Claims.USER_ID);

            if (string.IsNullOrEmpty(context.Request.QueryString.Value))
            {
                return Redirect(context);
            }

            var queryString = context.Request.QueryString.Value!.Substring(1);
            if (string.IsNullOrEmpty(queryString))
            {
                return Redirect(context);
            }

            var query = QueryHelpers.ParseQuery(queryString);
            if (!query.ContainsKey(SimpleIdentityProviderConstants.Parameters.CHANGE_PASSWORD_REDIRECT_URI))
            {
                return Redirect(context);
            }

            var post_change_password_redirect_uri = query[SimpleIdentityProviderConstants.Parameters.CHANGE_PASSWORD_REDIRECT_URI];
            if (CollectionUtilities.IsNullOrEmpty(post_change_password_redirect_uri))
            {
                return Redirect(context);
            }

            post_change_password_redirect_uri = post_change_password_redirect_uri.ToString().TrimEnd('/');
            if (CollectionUtilities.IsNullOrEmpty(post_change_password_redirect_uri))
            {
                return Redirect(context);
            }

            var callbackUrls = simpleidpOptions.IdpSettings.GetCallbackUrls();
            var callbackUrl = callbackUrls.FirstOrDefault(uri => (post_change_password_redirect_uri.ToString() + "/").StartsWith(uri.TrimEnd('/') + "/"));
            if (callbackUrl == null)
            {
                return Redirect(context);
            }

            // Besides the user id cookie, this requires an app session whose first role claim,
            // lowercased, equals ADMINISTRATOR. Any other session goes to Redirect.
            var authenticateSessionResult = await context.AuthenticateAsync(SimpleIdentityProviderSchemas.AppSession);
            if (!(authenticateSessionResult is
                  {
                      Succeeded: true,
                      Principal: not null
                  } && authenticateSessionResult.Principal.HasClaim(c => c.Type == SimpleIdentityProviderConstants.Claims.ROLE) 
                  && authenticateSessionResult.Principal.Claims.FirstOrDefault(c => c.Type == SimpleIdentityProviderConstants.Claims.ROLE)?.Value?.ToLowerInvariant() == SimpleIdentityProviderConstants.DefaultRoles.ADMINISTRATOR))
            {
                return Redirect(context);
            }

            var invalidCredentials = query.ContainsKey("invalid_credentials") && query["invalid_credentials"] == "true";

            var interactionsKey = $"change-password-{userId}";
            interactionsStore.Remove(interactionsKey);

            var uid = Guid.NewGuid().ToString();
            // Stores the bare query, which carries the change-password redirect parameter, for the
            // POST handler to reparse. As with login, any older entry was removed first, because
            // Add throws on an existing key.
            interactionsStore.Add(interactionsKey, (uid, queryString));

            var templateFilePath = Path.Combine(simpleIdpFilesPath, "change-password.ejs");

            var pageValues = Tools.ConvertPocoToDictionary(simpleidpOptions.PageStrings);
            pageValues.Add("uid", uid);
            pageValues.Add("embeddedAuthPath", simpleidpOptions.IdpSettings.AuthPath);
            pageValues.Add("tabTitle", simpleidpOptions.PageStrings.tabTitleChangePassword);
            pageValues.Add("header", simpleidpOptions.PageStrings.headerChangePassword);

            if (invalidCredentials)
            {
                pageValues.Add("invalidCredentials", simpleidpOptions.PageStrings.invalidCredentials2);
            }
            else
            {
                pageValues.Add("invalidCredentials", "");
            }

            // Variant 1 labels are always used, because changing a password always requires the
            // old one.
            pageValues.Add("password", simpleidpOptions.PageStrings.password1);
            pageValues.Add("passwordIsRequired", simpleidpOptions.PageStrings.passwordIsRequired1);
            pageValues.Add("passwordPlaceholder", simpleidpOptions.PageStrings.passwordPlaceholder1);
            
            var content = EjsTemplateHelper.RenderEjs(templateFilePath, pageValues);

            return TypedResults.File(Encoding.UTF8.GetBytes(content), "text/html; charset=utf-8");
        });

        // Receives the password form. It repeats the GET checks on the stored query, including the
        // prefix callback match and the administrator session, before doing anything.
        group.MapMethods("/interaction/{uid}/change-password", new List<string>
        {
            HttpMethods.Post
        }, async (HttpContext context, SimpleIdentityProviderOptions simpleidpOptions, UserManager<ApplicationUser> userManager) =>
        {
            var authenticateResult = await context.AuthenticateAsync(SimpleIdentityProviderSchemas.CookieAuthenticationScheme);
            
            if (authenticateResult is not
                {
                    Succeeded: true,
                    Principal: not null
                } || !authenticateResult.Principal.HasClaim(c => c.Type == SimpleIdentityProviderConstants.Claims.USER_ID))
            {
                return Redirect(context);
            }
            
            var userId = authenticateResult.Principal.GetClaim(SimpleIdentityProviderConstants.Claims.USER_ID);

            var interactionsKey = $"change-password-{userId}";
            if (string.IsNullOrEmpty(userId) || !interactionsStore.ContainsKey(interactionsKey))
            {
                return Redirect(context);
            }

            var queryString = interactionsStore[interactionsKey].Item2;
            
            var uid = interactionsStore[interactionsKey].Item1;
            // Removed before any check runs, so a failed attempt needs a fresh GET change-password
            // page.
            interactionsStore.Remove(interactionsKey);

            context.Request.RouteValues.TryGetValue("uid", out var uid_p);

            var uid_string = uid_p?.ToString();

            if (string.IsNullOrEmpty(uid_string))
            {
                return Redirect(context);
            }
            
            var query = QueryHelpers.ParseQuery(queryString)!;

            if (!query.ContainsKey(SimpleIdentityProviderConstants.Parameters.CHANGE_PASSWORD_REDIRECT_URI))
            {
                return Redirect(context);
            }

            var post_change_password_redirect_uri = query[SimpleIdentityProviderConstants.Parameters.CHANGE_PASSWORD_REDIRECT_URI];
            if (CollectionUtilities.IsNullOrEmpty(post_change_password_redirect_uri))
            {
                return Redirect(context);
            }

            post_change_password_redirect_uri = post_change_password_redirect_uri.ToString().TrimEnd('/');
            if (CollectionUtilities.IsNullOrEmpty(post_change_password_redirect_uri))
            {
                return Redirect(context);
            }

            var callbackUrls = simpleidpOptions.IdpSettings.GetCallbackUrls();
            var callbackUrl = callbackUrls.FirstOrDefault(uri => (post_change_password_redirect_uri.ToString() + "/").StartsWith(uri.TrimEnd('/') + "/"));
            if (callbackUrl == null)
            {
                return Redirect(context);
            }
            
            var authenticateSessionResult = await context.AuthenticateAsync(SimpleIdentityProviderSchemas.AppSession);
            if (!(authenticateSessionResult is
                  {
                      Succeeded: true,
                      Principal: not null
                  } && authenticateSessionResult.Principal.HasClaim(c => c.Type == SimpleIdentityProviderConstants.Claims.ROLE) 
                  && authenticateSessionResult.Principal.Claims.FirstOrDefault(c => c.Type == SimpleIdentityProviderConstants.Claims.ROLE)?.Value?.ToLowerInvariant() == SimpleIdentityProviderConstants.DefaultRoles.ADMINISTRATOR))
            {
                return Redirect(context);
            }
            
            if (uid_string != uid)
            {
                return Results.Redirect(post_change_password_redirect_uri);
            }

            // Without the change-password-btn value "confirmed", for example on cancel, nothing is
            // changed and the browser returns to the callback.
            if (!(context.Request.Form.ContainsKey("change-password-btn") && context.Request.Form["change-password-btn"] == "confirmed"))
            {
                return Results.Redirect(post_change_password_redirect_uri);
            }

            var oldPassword = context.Request.Form["old_password"];
            var newPassword = context.Request.Form["new_password"];
            var newPassword2 = context.Request.Form["new_password2"];
            // All three fields must be non-empty, and the new password must equal its repetition.
            // A failure goes to Redirect, which finds no query on this POST and falls back to the
            // Referer, usually the change-password page. That page's callback must then match a
            // configured URL exactly.
            if (string.IsNullOrEmpty(oldPassword) || string.IsNullOrEmpty(newPassword) || string.IsNullOrEmpty(newPassword2) || newPassword != newPassword2)
            {
                return Redirect(context);
            }

            // The administrator account is looked up by its configured name. When it does not
            // exist yet, the first successful change creates it.
            var applicationUser = await userManager.FindByNameAsync(simpleidpOptions.IdpSettings.AdministratorUserName);
            if (applicationUser == null)
            {
                var passwordHasher = new PasswordHasher<IdentityUser>();
                // The configured default password is passed as the hashed argument. The setting
                // must therefore hold a password hash in the Identity hasher's format, not plain
                // text.
                var passwordVerificationResult = passwordHasher.VerifyHashedPassword(new IdentityUser(), simpleidpOptions.IdpSettings.DefaultAdministratorUserPassword, oldPassword);
                if (passwordVerificationResult != PasswordVerificationResult.Success)
                {
                    return Results.Redirect($"/{simpleidpOptions.IdpSettings.AuthPath}/change-password?{SimpleIdentityProviderConstants.Parameters.CHANGE_PASSWORD_REDIRECT_URI}={HttpUtility.UrlEncode(post_change_password_redirect_uri)}&invalid_credentials=true");
                }

                // The Id uses the same SHA-256 hex of the username that authorize computes from
                // the session claim, so both describe the administrator with the same Id.
                var user = new ApplicationUser()
                {
                    Id = Tools.ComputeSha256HashAsHex(simpleidpOptions.IdpSettings.AdministratorUserName),
                    UserName = simpleidpOptions.IdpSettings.AdministratorUserName,
                    UserType = UserType.Administrator
                };

                // Creating the user sets the new password through UserManager. A failure, such as
                // a password rejected by the configured validators, sends the user back with the
                // error flag.
                var createResult = await userManager.CreateAsync(user, newPassword!);
                if (!createResult.Succeeded)
                {
                    return Results.Redirect($"/{simpleidpOptions.IdpSettings.AuthPath}/change-password?{SimpleIdentityProviderConstants.Parameters.CHANGE_PASSWORD_REDIRECT_URI}={HttpUtility.UrlEncode(post_change_password_redirect_uri)}&invalid_credentials=true");
                }
            }
            else
            {
                // For an existing user, ChangePasswordAsync checks the old password itself and
                // fails when it is wrong.
                var changePasswordResult = await userManager.ChangePasswordAsync(applicationUser, oldPassword, newPassword);
                if (!changePasswordResult.Succeeded)
                {
                    // The failure URL rebuilds the GET page's query, with only the encoded
                    // callback and the error flag. The GET then validates it again and creates a
                    // new interaction.
                    return Results.Redirect($"/{simpleidpOptions.IdpSettings.AuthPath}/change-password?{SimpleIdentityProviderConstants.Parameters.CHANGE_PASSWORD_REDIRECT_URI}={HttpUtility.UrlEncode(post_change_password_redirect_uri)}&invalid_credentials=true");
                }
            }

            
            return Results.Redirect(post_change_password_redirect_uri);
        });

        // Every caller in this method passes only the context, so a Forbid here uses the default
        // scheme, the server_error code and the description "server error". The helper first tries
        // to redirect to an allowed callback found in the request.
        Microsoft.AspNetCore.Http.IResult Redirect(HttpContext context, string? authenticationScheme = null, string? error = null, string? errorDescription = null)
        {
            var origQueryString = context.Request?.QueryString.Value;
            if (!string.IsNullOrWhiteSpace(origQueryString) && origQueryString.StartsWith("?"))
            {
                origQueryString = origQueryString?.Substring(1);
            }
            if (string.IsNullOrWhiteSpace(origQueryString))
            {
                // get return url from orignal http request's referer
                origQueryString = context.Request?.Headers.Referer.FirstOrDefault()?.Split("?").Reverse().FirstOrDefault();
            }
            if (!string.IsNullOrWhiteSpace(origQueryString))
            {
                var redirectUri = string.Empty;
                var callbackUrls = simpleidpOptions.IdpSettings.GetCallbackUrls();

                var origQuery = QueryHelpers.ParseQuery(origQueryString);

                // Prefers the query inside the return URL. As elsewhere, the return URL must
                // contain a '?', or index [1] throws.
                if (origQuery.ContainsKey(SimpleIdentityProviderConstants.Parameters.RETURN_URL))
                {
                    var returnUrl = origQuery[SimpleIdentityProviderConstants.Parameters.RETURN_URL];
                    if (CollectionUtilities.IsNullOrEmpty(returnUrl) == false)
                    {
                        var origQuery1 = QueryHelpers.ParseQuery(returnUrl.ToString().Split("?")[1]);

                        // Tries redirect_uri, then the logout parameter, then the change-password
                        // parameter. It returns the first non-empty, slash-trimmed value that
                        // exactly equals a configured callback.
                        redirectUri = (new List<string> { SimpleIdentityProviderConstants.Parameters.REDIRECT_URI, SimpleIdentityProviderConstants.Parameters.LOGOUT_REDIRECT_URI, SimpleIdentityProviderConstants.Parameters.CHANGE_PASSWORD_REDIRECT_URI })
                        .Where(uri_name => origQuery1.ContainsKey(uri_name) && !CollectionUtilities.IsNullOrEmpty(origQuery1[uri_name]))
                        .Select(uri_name => origQuery1[uri_name].ToString().TrimEnd('/'))
                        .Where(uri => callbackUrls.FirstOrDefault(curi => curi == uri) != null).FirstOrDefault();
                    }
                }
                // When the return URL gave no allowed target, or was absent, the same three
                // parameters are searched in the outer query itself.
                if (string.IsNullOrWhiteSpace(redirectUri))
                {
                    redirectUri = (new List<string> { SimpleIdentityProviderConstants.Parameters.REDIRECT_URI, SimpleIdentityProviderConstants.Parameters.LOGOUT_REDIRECT_URI, SimpleIdentityProviderConstants.Parameters.CHANGE_PASSWORD_REDIRECT_URI })
                    .Where(uri_name => origQuery.ContainsKey(uri_name) && !CollectionUtilities.IsNullOrEmpty(origQuery[uri_name]))
                    .Select(uri_name => origQuery[uri_name].ToString().TrimEnd('/'))
                    .Where(uri => callbackUrls.FirstOrDefault(curi => curi == uri) != null).FirstOrDefault();
                }
                if (!string.IsNullOrWhiteSpace(redirectUri))
                {
                    return Results.Redirect(redirectUri);
                }
            }

           // A null scheme list leaves the choice of scheme to the app's default forbid scheme.
           return TypedResults.Forbid(
                                authenticationSchemes: string.IsNullOrEmpty(authenticationScheme) ? null : new List<string>() { authenticationScheme },
                                properties: new AuthenticationProperties(
                                    UseServerExtensions.QueryDictionary(new (string, string)[] {
                                        (OpenIddictServerAspNetCoreConstants.Properties.Error, string.IsNullOrEmpty(error) ? Errors.ServerError : error),
                                        (OpenIddictServerAspNetCoreConstants.Properties.ErrorDescription, "server error")
                                    })));
        }

        // Returned so the call can be chained. The endpoints above are already registered at this
        // point.
        return app;
    }

    /// <summary>
    /// Decides, for each claim, whether it goes into the access token, the identity token, both, or
    /// neither. The identity token is used only when the matching scope was granted to the
    /// principal.
    /// </summary>
    private static IEnumerable<string> GetDestinations(Claim claim)
    {
        // Note: by default, claims are NOT automatically included in the access and identity tokens.
        // To allow OpenIddict to serialize them, you must attach them a destination, that specifies
        // whether they should be included in access tokens, in identity tokens or in both.

        switch (claim.Type)
        {
            // Only claim types equal to these standard names are handled here. A claim with any
            // other type falls through to the default branch and reaches only the access token.
            case Claims.Name or Claims.PreferredUsername:
                yield return Destinations.AccessToken;

                if (claim.Subject.HasScope(Scopes.Profile))
                {
                    yield return Destinations.IdentityToken;
                }

                yield break;

            case Claims.Email:
                yield return Destinations.AccessToken;

                if (claim.Subject.HasScope(Scopes.Email))
                {
                    yield return Destinations.IdentityToken;
                }

                yield break;

            // Accepts a scope literally named "role" as well as the roles scope, matching the
            // scope check used when the role claims were added.
            case Claims.Role:
                yield return Destinations.AccessToken;

                if (claim.Subject.HasScope(Scopes.Roles) || claim.Subject.HasScope("role"))
                {
                    yield return Destinations.IdentityToken;
                }
                yield break;

            // Never include the security stamp in the access and identity tokens, as it's a secret value.
            case "AspNet.Identity.SecurityStamp": yield break;

            // Any other claim, including the subject, goes only to the access token and never to
            // the identity token.
            default:
                yield return Destinations.AccessToken;
                yield break;
        }
    }
}
