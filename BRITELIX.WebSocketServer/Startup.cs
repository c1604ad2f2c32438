/*
 * Sets up the ASP.NET Core host for the WebSocket server. The constructor clears a static service
 * cache and fills it with a new WebSocketManager and ExceptionThrower before the DI container
 * exists. ConfigureServices registers logging, auth, the Python device dispatcher and the business
 * and database services. Configure first connects the dispatcher through a short-lived scope, then
 * builds the request pipeline: routing, connection-lifetime scoping, WebSockets, the WebSocket
 * middleware and health endpoints.
 */
using Microsoft.AspNetCore.Http;

namespace BRITELIX.WebSocketServer
{
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Hosting;
    using BRITELIX.API.ApplicationBuilder;
    using BRITELIX.DeviceProviderPyRunner;
    using BRITELIX.Entities.AutoMapper;
    using BRITELIX.ErrorLogger;
    using BRITELIX.Utilities;
    using BRITELIX.Utilities.Auth;
    using BRITELIX.Utilities.Services;
    using BRITELIX.Utilities.WebSocketClient;
    using BRITELIX.WebSocketServer.Features;
    using BRITELIX.WebSocketServer.Messaging;
    using BRITELIX.WebSocketServer.Middleware;
    using Serilog;
    using System;
    using System.Net.WebSockets;

    public class Startup
    {
        private IConfiguration Configuration { get; }
        private IWebHostEnvironment Environment { get; }
        public Startup(IConfiguration configuration, IWebHostEnvironment environment)
        {
            // Clearing before the two SetCachedService calls keeps instances from an earlier
            // Startup in the same process from being reused.
            ServiceCache.ClearCache();
            Configuration = configuration;
            LoggingProvider.Instance.GetConfiguration(configuration);
            WebSocketManager webSocketManager = new WebSocketManager();
            ServiceCache.SetCachedService(webSocketManager);
            ExceptionThrower exceptionThrower = new ExceptionThrower();
            ServiceCache.SetCachedService(exceptionThrower);
            Environment = environment;
        }

        public void ConfigureServices(IServiceCollection services)
        {
            // The logger is built once here and registered as a single shared instance.
            services.AddSingleton(LoggingProvider.Instance.CreateLogger());
            services.AddHttpContextAccessor();
            services.AddSingleton<IAuthService, AuthService>();
            // As a singleton, the instance connected in Configure is the same one every later
            // scope resolves.
            services.AddSingleton<PyRunnerDeviceControlDispatcher>();
            // Scoped, so each request scope gets its own factory.
            services.AddScoped<IWSMessageProcessorFactory, WSMessageProcessorFactory>();
            services.AddBusinessDependencies();
            services.AddDatabaseDependencies(Configuration.GetConnectionString("DefaultConnection"), Environment);
            services.AddAutoMapper(typeof(ProfileMapping));
        }

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env, IServiceScopeFactory serviceScopeFactory)
        {
            // Important: Connect before processing messages
            using (var scope = serviceScopeFactory.CreateScope())
            {
                // GetService returns null when the type is not registered, so the check below
                // skips connecting instead of throwing.
                var pythonDispatcher = scope.ServiceProvider.GetService<PyRunnerDeviceControlDispatcher>();
                if (pythonDispatcher is not null)
                {
                    pythonDispatcher.Connect();
                }
            }
            app.UseRouting();

            app.UseConnectionLifetimeForScope();

            // The server pings each socket every 30 seconds so idle connections are not dropped.
            app.UseWebSockets(new WebSocketOptions
            {
                KeepAliveInterval = TimeSpan.FromSeconds(30),
            });

            // Added after UseWebSockets so this middleware can accept WebSocket upgrade requests.
            app.UseMiddleware<WebSocketMiddleware>();

            // Keeps personal data out of IdentityModel log and exception messages.
            Microsoft.IdentityModel.Logging.IdentityModelEventSource.ShowPII = false;

            app.UseEndpoints(endpoints =>
            {
                // The greeting at the root path is mapped only in Development, while /health is
                // always available.
                if (env.IsDevelopment())
                {
                    endpoints.MapGet("/", [Microsoft.AspNetCore.Authorization.AllowAnonymous] (Microsoft.Extensions.Configuration.IConfiguration configuration) => "Hello! from " + configuration["Environment"] + " Environment").WithDescription("Endpoint for <b>health check</b><br> Health Check should return 200 success").WithSummary("Health Check API");
                }
                endpoints.MapGet("/health", [Microsoft.AspNetCore.Authorization.AllowAnonymous] () => "healthy").WithDescription("Endpoint for <b>health check</b><br> Health Check should return 200 success").WithSummary("Health Check API");
            });
        }
    }

}
