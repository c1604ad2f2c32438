namespace BRITELIX.WebSocketServer.Messaging
{
    using System.Threading.Tasks;

    public interface IWSMessageProcessor
    {
        Task Execute();
    }
}
