/*
 * Registers the web API's services: an 8 GB multipart form limit, controllers whose JSON output
 * drops null properties, Swagger with a Bearer token scheme, a configurable default CORS policy,
 * authentication, a background lock-checking worker, the database settings, per-request helper
 * classes and the shared logger. Program calls AddAPIDependencies once, before the app is built,
 * so every registration here must happen before the container exists.
 */
using BRITELIX.ControlService.Control;
using Microsoft.OpenApi.Models;
using BRITELIX.ControlService.Helpers;
using BRITELIX.ErrorLogger;
using BRITELIX.Utilities.Auth;
using BRITELIX.ControlService.Model;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Http.Features;

namespace BRITELIX.ControlService;
public static class DependencyInjection
{
    public static IServiceCollection AddAPIDependencies(this IServiceCollection services, IConfiguration configuration)
    {
        services.Configure<FormOptions>(options =>
        {
            // Matches the Kestrel MaxRequestBodySize set in Program, so a large upload is not
            // rejected by one limit while the other allows it.
            options.MultipartBodyLengthLimit = 8L * 1024 * 1024 * 1024; // 8 GB 
        });

        services.AddControllers()
            .AddJsonOptions(options =>
            {
                options.JsonSerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
            });
        services.AddEndpointsApiExplorer();

        services.AddSwaggerGen(c =>
        {
            c.SwaggerDoc("v1", new OpenApiInfo { Title = "BRITELIX.ControlService API v1", Version = "v1" });
            c.AddSecurityDefinition("Bearer", new OpenApiSecurityScheme
            {
                In = ParameterLocation.Header,
                Description = "Please enter a valid token",
                Name = "Authorization",
                Type = SecuritySchemeType.Http,
                BearerFormat = "JWT",
                Scheme = "Bearer"
            });
            c.AddSecurityRequirement(new OpenApiSecurityRequirement
            {
                {
                    new OpenApiSecurityScheme
                    {
                        // The Id must match the name given to AddSecurityDefinition, or Swagger UI
                        // will not attach the token to requests; the empty array means no scopes.
                        Reference = new OpenApiReference
                        {
                            Type = ReferenceType.SecurityScheme,
                            Id = "Bearer"
                        }
                    },
                    new string[]{}
                }
            });
        });
        services.AddCors(options =>
        {
            options.AddDefaultPolicy(policy =>
            {
                policy.AllowAnyMethod()
                    .AllowAnyHeader();

                // An unset or empty value adds no origin, so cross-origin requests are refused.
                // "*" allows any origin. Anything else is read as a comma list, trimmed with
                // blanks dropped, so "a, ,b" gives origins a and b.
                var accessControlAllowOriginConfig = configuration["AccessControlAllowOrigin"];
                if (!string.IsNullOrEmpty(accessControlAllowOriginConfig))
                {
                    if (accessControlAllowOriginConfig == "*")
                    {
                        policy.AllowAnyOrigin();
                    }
                    else
                    {
                        policy.WithOrigins(accessControlAllowOriginConfig.Split(",")
                            .Select(o => o.Trim())
                            .Where(o => !string.IsNullOrEmpty(o))
                            .ToArray());
                        // Credentials are enabled only in this explicit-origin branch, because
                        // ASP.NET Core rejects AllowCredentials combined with AllowAnyOrigin.
                        policy.AllowCredentials();
                    }
                }
            });
        });
        services.AddAuth(configuration);
      
        services.AddHostedService<RegisterCheckLocksWorker>();

        // The settings are read once at startup, so later configuration changes take effect only
        // after a restart.
        services.AddSingleton(DatabasesConfig.FromConfiguration(configuration));
        // These helpers are scoped, so each request gets its own instances.
        services.AddScoped<InstallHelper>();
        services.AddScoped<MigrationsHelper>();
        services.AddScoped<DatabaseHelper>();
        services.AddScoped<SoftwareUpdatesHelper>();
        services.AddScoped<BackupAndRestore>();
        services.AddSingleton<ILoggingProvider>( LoggingProvider.Instance);
        // The configuration is passed in before CreateLogger runs, and the logger that call
        // returns is registered once as a singleton.
        LoggingProvider.Instance.GetConfiguration(configuration);
        services.AddSingleton(LoggingProvider.Instance.CreateLogger());

        return services;
    }

}
