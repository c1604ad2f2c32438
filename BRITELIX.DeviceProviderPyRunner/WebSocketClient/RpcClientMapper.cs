namespace BRITELIX.DeviceProviderPyRunner.WebSocketClient
{
    /// <summary>
    /// Forwards client messages to the firmware through the device control dispatcher.
    /// </summary>
    public static class RpcClientMapper
    {
        /// <summary>
        /// The argument order flips here: the dispatcher takes the message first, then the
        /// connection id.
        /// </summary>
        public static void MapperToFirmware(string connectionId, string message, PyRunnerDeviceControlDispatcher deviceControlDispatcher)
        {
            deviceControlDispatcher.SentToFirmware(message, connectionId);
        }
    }
}
