namespace BRITELIX.WebSocketServer.Features
{
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Http;
    using Microsoft.Extensions.DependencyInjection;
    using System;

    public static class ConnectionLifetimeForScope
    {
        /// <summary>
        /// Gives each connection its own service scope: the scoped services of a WebSocket connection live until the connection closes.
        /// </summary>
        public static IApplicationBuilder UseConnectionLifetimeForScope(this IApplicationBuilder app)
        {
            return app.Use(async (context, next) =>
            {
                IServiceProvider requestServices = context.RequestServices;
                await using var scope = requestServices.GetRequiredService<IServiceScopeFactory>().CreateAsyncScope();
                context.RequestServices = scope.ServiceProvider;
                try
                {
                    await next(context);
                }
                finally
                {
                    context.RequestServices = requestServices;
                }
            });
        }
    }
}
