/*
 * Creates a new message processor on every Create call, filling its constructor arguments from the
 * service provider the factory was given.
 */
namespace BRITELIX.WebSocketServer.Messaging
{
    using Microsoft.Extensions.DependencyInjection;
    using System;

    public class WSMessageProcessorFactory : IWSMessageProcessorFactory
    {
        private readonly IServiceProvider _serviceProvider;

        public WSMessageProcessorFactory(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// ActivatorUtilities builds the type even when WSMessageProcessor itself is not registered
        /// in the container.
        /// </summary>
        public IWSMessageProcessor Create() =>
            ActivatorUtilities.CreateInstance<WSMessageProcessor>(_serviceProvider);
    }
}
