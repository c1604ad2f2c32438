using System.Diagnostics;
using System.IO;

using BRITELIX.ErrorLogger;

using Serilog.Events;


namespace BRITELIX.ControlService.Helpers;

public static class ProcessHelper
{
    private static readonly LoggingProvider _logger = LoggingProvider.Instance;

    /// <summary>
    /// Returns true when the process exists and has not exited. A non-empty argsSubstring can only
    /// turn the answer false when the command line was actually read.
    /// </summary>
    public static bool IsProcessRunning(
        int processId,
        string argsSubstring
        )
    {
        try
        {
            var process = System.Diagnostics.Process.GetProcessById(processId);

            if (process.HasExited)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(argsSubstring)) {
                string currentArgs = ProcessHelper.GetCommandLineArguments(processId);

                // An empty command line (unreadable or unavailable) skips the substring test, so
                // the process still counts as running.
                if (!string.IsNullOrEmpty(currentArgs))
                {
                    if (currentArgs.Contains(argsSubstring))
                    {
                        return true;
                    }

                    return false;
                }

                // continue to true below
            }

            return true;
        }
        catch (ArgumentException)
        {
            // GetProcessById throws ArgumentException when no process has this id.
            _logger.LogWithCallerDetails($"Process with ID {processId} does not exist.", LogEventLevel.Error);
            return false; // Process with the given ID doesn't exist
        }
    }

    public static string GetCommandLineArguments(
        int processId
        )
    {
        try
        {
            var procFilePath = $"/proc/{processId}/cmdline";

            // Check if the file system for process details is available (common on Unix-like systems).
            if (File.Exists(procFilePath))
            {
                // Read the content of the /proc/{processId}/cmdline file to get the command-line arguments.
                var commandLine = File.ReadAllText(procFilePath);

                // Arguments are separated by null characters, so replace them with spaces.
                commandLine = commandLine.Replace('\0', ' ');

                // The trailing NUL also becomes a space, e.g. "dotnet\0app.dll\0" gives "dotnet
                // app.dll ".
                return commandLine;
            }

            // Process information not available or inaccessible
            return String.Empty;
        }
        catch (Exception e)
        {
            _logger.LogWithCallerDetails($"Error retrieving command-line arguments: {e.Message}", LogEventLevel.Error);
            return String.Empty;
        }
    }
}
