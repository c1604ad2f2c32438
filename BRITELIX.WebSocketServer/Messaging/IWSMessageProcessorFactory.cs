namespace BRITELIX.WebSocketServer.Messaging
{
    public interface IWSMessageProcessorFactory
    {
        IWSMessageProcessor Create();
    }
}
