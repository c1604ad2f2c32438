/*
 * Pipeline step that hands WebSocket upgrade requests to a freshly created message processor and
 * passes every other request on unchanged.
 */
namespace BRITELIX.WebSocketServer.Middleware
{
    using Microsoft.AspNetCore.Http;
    using BRITELIX.WebSocketServer.Messaging;
    using System;
    using System.Threading.Tasks;

    public class WebSocketMiddleware
    {
        private readonly RequestDelegate _next;

        public WebSocketMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        /// <summary>
        /// The factory comes in per request because middleware is built once, while the factory is
        /// registered as scoped.
        /// </summary>
        public async Task InvokeAsync(HttpContext context, IWSMessageProcessorFactory wsMessageProcessorFactory)
        {
            if (context.WebSockets.IsWebSocketRequest)
            {
                // WebSocket requests end here; _next is never called for them.
                await wsMessageProcessorFactory.Create().Execute();
            }
            else
            {
                await _next(context);
            }
        }
    }
}
