/*
 * Starts the PyRunner Windows simulator by launching Bin\StartWinSim.cmd under the given
 * installation path, unless it already appears to be running. Returns whether a launch was made;
 * any exception is logged and yields false.
 */
using BRITELIX.ErrorLogger;
using Serilog.Events;
using System;
using System.Diagnostics;
using System.Linq;

namespace BRITELIX.DeviceProviderPyRunner
{
    public class PyRunnerHelper
    {
        private static readonly ILoggingProvider _logger = LoggingProvider.Instance;

        /// <summary>
        /// Method to start PyRunner simulator and it will act like a actual PyRunner itself
        /// </summary>
        /// <returns>true if simulator started else false</returns>
        public static bool StartSimulation(string path)
        {
            try
            {
                var processes = Process.GetProcessesByName("Python");

                // The launch is skipped only when Python windows titled with PyRunner and with
                // Django Server are both found; either one alone does not count.
                if (processes.Any(x => x.MainWindowTitle.Contains("PyRunner")) &&
                    processes.Any(x => x.MainWindowTitle.Contains("Django Server")))
                    return false;

                var virtualEnvPath = System.IO.Path.Combine(path, "VirtualEnv");
                var pyRunnerBinPath = System.IO.Path.Combine(path, "Bin", "StartWinSim.cmd");

                var workingDirectory = System.IO.Path.Combine(path, "Bin");

                Process.Start(new ProcessStartInfo
                {
                    FileName = pyRunnerBinPath,
                    CreateNoWindow = true,
                    WorkingDirectory = workingDirectory
                });

                // True once the script process has been started, not once the simulator is ready.
                return true;
            }
            catch (Exception ex)
            {
              
                _logger.LogWithCallerDetails("Starting PyRunner simulation failed", LogEventLevel.Error,
                    ex);
                return false;
            }
        }
    }
}
