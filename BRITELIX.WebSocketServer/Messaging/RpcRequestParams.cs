/*
 * Plain parameter holder: chamber setting number, target and difference temperatures, and a
 * switch-off-after-protocol flag.
 */
namespace BRITELIX.WebSocketServer.Messaging
{
    public class RpcRequestParams
    {
        public int ChamberSetting { get; set; }
        public double TargetTemperature { get; set; }
        public double DiffTemperature { get; set; }
        public bool SetOffAfterProtocol { get; set; }
    }
}
