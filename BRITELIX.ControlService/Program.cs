/*
 * Starts the web host. It sets up Kestrel listeners from configuration and registers services
 * through AddAPIDependencies. It then maps an anonymous health check, Swagger in development,
 * CORS, routing, authorization and the controllers before running.
 */
using BRITELIX.ControlService;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using System.Security.Authentication;
using BRITELIX.Utilities.Auth;
using Serilog;
using BRITELIX.ErrorLogger;

internal class Program
{
    private static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);

        builder.WebHost.ConfigureKestrel(serverOptions =>
        {
            serverOptions.AllowSynchronousIO = true;

            // Each port is optional: a missing key skips that listener, while a non-numeric value
            // makes int.Parse throw at startup.
            var httpPort = builder.Configuration?.GetSection("Endpoints:Http:Port").Value;
            if (!string.IsNullOrEmpty(httpPort))
            {
                serverOptions.ListenAnyIP(int.Parse(httpPort), listenOptions =>
                {
                    listenOptions.Protocols = HttpProtocols.Http1AndHttp2AndHttp3;
                });
            }

            var httpsPort = builder.Configuration?.GetSection("Endpoints:Https:Port").Value;
            if (!string.IsNullOrEmpty(httpsPort))
            {
                serverOptions.ListenAnyIP(int.Parse(httpsPort), listenOptions =>
                {
                    listenOptions.UseHttps(httpsOptions =>
                    {
                        // HTTPS on this listener accepts TLS 1.2 only.
                        httpsOptions.SslProtocols = SslProtocols.Tls12;
                    });
                    listenOptions.Protocols = HttpProtocols.Http1AndHttp2AndHttp3;

                });

            }
        });

        // This is a second ConfigureKestrel callback, and both run. The 8 GB body limit therefore
        // applies alongside the listeners and matches the form limit in AddAPIDependencies.
        builder.WebHost.ConfigureKestrel(serverOptions =>
        {
            serverOptions.Limits.MaxRequestBodySize = 8L * 1024 * 1024 * 1024; // 8 GB

        });

        builder.Services.AddAPIDependencies(builder.Configuration!);

        var app = builder.Build();

        // Returns the plain text "healthy" and is exempt from authorization.
        app.MapGet("/health", () => "healthy").AllowAnonymous();


        if (app.Environment.IsDevelopment())
        {
            app.UseSwagger();
            app.UseSwaggerUI(c => c.SwaggerEndpoint("/swagger/v1/swagger.json", "BRITELIX.ControlService API v1"));
        }

        app.UseCors();
        app.UseRouting();
        app.UseAuthorization();
        app.MapControllers();
        app.UseExceptionHandler(o =>
        {
        });
     
        app.Run();
    }
}
