using BRITELIX.API;
using BRITELIX.API.ApplicationBuilder;
using BRITELIX.Entities.DBMigrationContext;
using BRITELIX.Utilities.Auth;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using System.Security.Authentication;

public partial class Program
{
    private static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);

        builder.WebHost.ConfigureKestrel(serverOptions =>
        {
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
                        httpsOptions.SslProtocols = SslProtocols.Tls12;
                    });
                    listenOptions.Protocols = HttpProtocols.Http1AndHttp2AndHttp3;
                });
            }
        });

        builder.Services.AddAPIDependencies(builder.Configuration!);
        builder.Services.AddBusinessDependencies();
        builder.Services.AddDatabaseDependencies(builder.Configuration!.GetConnectionString("DefaultConnection")!, builder.Environment);
        builder.Services.AddAuth(builder.Configuration!);
        builder.Services.AddHttpContextAccessor();

        var app = builder.Build();

        app.Services.MigrateDatabase(app.Configuration);

        app.MapGet("/health", () => "healthy").AllowAnonymous();

        app.UseExceptionHandler(o =>
        {
        });
        app.UseCors("CorsPolicy");
        app.UseRouting();
        if (app.Configuration["Auth:Required"] == "false")
        {
            // Without the identity provider, every request runs as the development user of MockHttpContext
            var developmentUser = BRITELIX.API.DependencyInjection.MockHttpContext().User;
            app.Use((context, next) =>
            {
                context.User = developmentUser;
                return next();
            });
        }
        app.UseAuthentication();
        app.UseAuthorization();
        app.MapControllers();

        app.Run();
    }
}
