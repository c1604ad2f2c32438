namespace BRITELIX.DeviceProviderPyRunner
{
    /// <summary>
    /// Class to serialize and deserialize the request and response for PyRunner
    /// </summary>
    internal class PyRunnerJsonSerializer : JsonSerializer 
    {
        /// <summary>
        /// Constructor for PyRunnerJsonSerializer
        /// </summary>
        public PyRunnerJsonSerializer() 
        {
        }
    }
}
