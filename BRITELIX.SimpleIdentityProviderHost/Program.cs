/*
 * Builds and runs the identity provider web host. It sets up Kestrel listeners from configuration
 * and registers logging, the IdP options, forwarded headers, CORS and authorization. It then
 * builds the app and wires the middleware pipeline before blocking in Run. The IdP options are
 * read once and the same object is shared by dependency injection and by the
 * SimpleIdentityProvider setup and routing calls.
 */
using BRITELIX.ErrorLogger;
using BRITELIX.SimpleIdentityProvider.Options;
using BRITELIX.SimpleIdentityProviderHost.Configuration;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.HttpOverrides;
using BRITELIX.SimpleIdentityProvider.Server;
using Serilog;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.IdentityModel.Logging;

void DependencyInjection(string[] args)
{

    //https://learn.microsoft.com/en-us/aspnet/core/migration/50-to-60?view=aspnetcore-8.0&tabs=visual-studio

    var builder = WebApplication.CreateBuilder(args);

    // Keeps personal data out of identity-model log and exception messages.
    IdentityModelEventSource.ShowPII = false;

    builder.WebHost.ConfigureKestrel(serverOptions =>
    {
        // A missing or empty port skips this listener, while a non-numeric value makes int.Parse
        // throw at startup.
        string? httpPort = builder.Configuration?.GetSection("Endpoints:Http:Port").Value;

        if (!string.IsNullOrEmpty(httpPort))
        {
            serverOptions.ListenAnyIP(int.Parse(httpPort), listenOptions =>
            {
                listenOptions.Protocols = HttpProtocols.Http1AndHttp2AndHttp3;
            });
        }

        string? httpsPort = builder.Configuration?.GetSection("Endpoints:Https:Port").Value;

        if (!string.IsNullOrEmpty(httpsPort))
        {
            serverOptions.ListenAnyIP(int.Parse(httpsPort), listenOptions =>
            {
                listenOptions.UseHttps(httpsOptions =>
                {
                    // The HTTPS listener is limited to TLS 1.2.
                    httpsOptions.SslProtocols = System.Security.Authentication.SslProtocols.Tls12;
                });

                listenOptions.Protocols = HttpProtocols.Http1AndHttp2AndHttp3;
            });
        }
    });

    builder.Services.AddSingleton<ILoggingProvider>(LoggingProvider.Instance);

    LoggingProvider.Instance.GetConfiguration(builder.Configuration!);

    builder.Services.AddSingleton(LoggingProvider.Instance.CreateLogger());

    // Read the IdP configuration appsettings.json
    var configuration = new IdpConfiguration(builder.Configuration!);
    var simpleidpOptions = configuration.Options;

    // Every resolution returns this same options instance.
    builder.Services.AddSingleton(_ => simpleidpOptions);

    builder.Services.Configure<ForwardedHeadersOptions>(options =>
    {
        // Only X-Forwarded-Proto is applied, so the request scheme follows the proxy while the
        // remote address and host stay as received.
        options.ForwardedHeaders = ForwardedHeaders.XForwardedProto;
    });

    builder.AddSimpleIdentityProvider(simpleidpOptions);

    builder.Services.AddCors(options =>
        {
            options.AddDefaultPolicy(policy =>
            {
                policy.AllowAnyMethod().AllowAnyHeader();

                var originsString = builder.Configuration["AccessControlAllowOrigin"];
                if (!string.IsNullOrEmpty(originsString))
                {
                    if (originsString == "*")
                        policy.AllowAnyOrigin();
                    else
                    {
                        var origins = originsString.Split(",").Select(o => o.Trim()).Where(o => !string.IsNullOrEmpty(o)).ToArray();
                        policy.WithOrigins(origins);

                        policy.AllowCredentials();  // add the AllowCredentials so the browser sends the cookies
                    }
                }
            });
        }
    );

    builder.Services.AddAuthorization();

    var app = builder.Build();

    app.MapGet("/health", () =>
    {
        return "healthy";
    }).AllowAnonymous();

    app.UseCors();
    // Runs before authentication so later steps see the forwarded scheme.
    app.UseForwardedHeaders();

    app.UseAuthentication();
    app.UseAuthorization();

    // Add the routing required for SimpleIdentityProvider
    app.UseSimpleIdentityProvider(simpleidpOptions);

    // Add the routing required to support login/logout user migration
    app.UseMigrationRouting();

    app.UseLanguageRouting();

    app.Run();

}

// args comes from the implicit top-level entry point.
DependencyInjection(args);
