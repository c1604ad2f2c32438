using System.Diagnostics;
using System.Text;
using BRITELIX.ControlService.Constants;
using BRITELIX.ControlService.Helpers;
using BRITELIX.ControlService.Model;
using BRITELIX.ErrorLogger;
using Serilog.Events;

namespace BRITELIX.ControlService.Control;

/// <summary>
/// Run status (with stdout/stderr), files, abort and delete of the sessions RunCmd runs, each in its folder /bodhi/run/current/sessions/{sessionId}
/// </summary>
public static class Session
{
    private static readonly LoggingProvider _logger = LoggingProvider.Instance;

    public static string SessionDir(string sessionId, bool create = true)
    {
        var sessionDir = Sanitize.BuildPath(App.BodhiRunCurrentFolder, App.SessionsFolder, sessionId);
        if (create)
        {
            Directory.CreateDirectory(sessionDir);
        }
        return sessionDir;
    }

    public static (bool, ControlResponse) DeleteSessionDir(string sessionId)
    {
        if (string.IsNullOrEmpty(sessionId))
        {
            return (false, new ControlResponse { status = "error", message = "Error: invalid 'sessionId' parameter" });
        }
        RunCmd.Sessions.TryRemove(sessionId, out _);
        return FileHelper.DeleteDirectory(SessionDir(sessionId, false));
    }

    public static async Task<(bool, ControlResponse)> GetSessionRunStatus(string sessionId, int waitForCompletionMs)
    {
        try
        {
            var sessionDir = SessionDir(sessionId, false);
            if (!Directory.Exists(sessionDir))
            {
                return (false, new ControlResponse { sessionId = sessionId, status = "error", message = "Session not found" });
            }

            var waited = Stopwatch.StartNew();
            while (IsRunning(sessionId) && waited.ElapsedMilliseconds < waitForCompletionMs)
            {
                await Task.Delay(100);
            }

            var running = IsRunning(sessionId);
            RunCmd.Sessions.TryGetValue(sessionId, out var runCmd);
            return (true, new ControlResponse
            {
                sessionId = sessionId,
                status = "success",
                message = running ? "Session is running" : "Session is not running",
                data = new SessionRunStatus
                {
                    isRunning = running,
                    exitCode = running ? null : runCmd?.ExitCode,
                    stdout = Encoding.UTF8.GetString(await ReadSessionFile(Path.Combine(sessionDir, App.STDOUT_FILE_NAME)) ?? []),
                    stderr = Encoding.UTF8.GetString(await ReadSessionFile(Path.Combine(sessionDir, App.STDERR_FILE_NAME)) ?? []),
                },
            });
        }
        catch (Exception ex)
        {
            var message = string.Format(LogMessages.ErrorGettingSessionStatus, sessionId, ex.Message);
            _logger.LogWithCallerDetails(message, LogEventLevel.Error);
            return (false, new ControlResponse { sessionId = sessionId, status = "error", message = message });
        }
    }

    public static (bool, ControlResponse) AbortSession(string sessionId)
    {
        try
        {
            if (!IsRunning(sessionId))
            {
                return (false, new ControlResponse { sessionId = sessionId, status = "error", message = "Session is not running" });
            }
            RunCmd.Sessions.TryGetValue(sessionId, out var runCmd);
            var process = runCmd?.Process ?? Process.GetProcessById(ReadPid(sessionId));
            process.Kill(entireProcessTree: true);
            return (true, new ControlResponse { sessionId = sessionId, status = "success", message = "Session aborted" });
        }
        catch (Exception ex)
        {
            var message = string.Format(LogMessages.ErrorAbortingProcess, sessionId, ex.Message);
            _logger.LogWithCallerDetails(message, LogEventLevel.Error);
            return (false, new ControlResponse { sessionId = sessionId, status = "error", message = message });
        }
    }

    public static async Task<(bool, SessionFileResponse)> GetSessionFile(string sessionId, string fileName)
    {
        try
        {
            var content = await ReadSessionFile(Path.Combine(SessionDir(sessionId, false), fileName));
            if (content == null)
            {
                return (false, new SessionFileResponse { sessionId = sessionId, status = "error", message = "File not found" });
            }
            return (true, new SessionFileResponse { sessionId = sessionId, status = "success", message = "Succeeded to read file", data = content });
        }
        catch (Exception ex)
        {
            var message = string.Format(LogMessages.ErrorGettingSessionFile, fileName, sessionId, ex.Message);
            _logger.LogWithCallerDetails(message, LogEventLevel.Error);
            return (false, new SessionFileResponse { sessionId = sessionId, status = "error", message = message });
        }
    }

    public static (bool, ControlResponse) DeleteSession(string sessionId)
    {
        if (IsRunning(sessionId))
        {
            return (false, new ControlResponse { sessionId = sessionId, status = "error", message = "Session is running, abort it first" });
        }
        var (deleted, response) = DeleteSessionDir(sessionId);
        response.sessionId = sessionId;
        return (deleted, response);
    }

    private static bool IsRunning(string sessionId)
    {
        if (RunCmd.Sessions.TryGetValue(sessionId, out var runCmd) && runCmd.Process != null)
        {
            return runCmd.ExitCode == null;
        }
        // started before this service (re)started: its pid is running with the sessionId in its command line
        var pid = ReadPid(sessionId);
        return pid != 0 && ProcessHelper.IsProcessRunning(pid, sessionId);
    }

    private static int ReadPid(string sessionId)
    {
        var pidFile = Path.Combine(SessionDir(sessionId, false), App.PID_FILE_NAME);
        return File.Exists(pidFile) && int.TryParse(File.ReadAllText(pidFile).Trim(), out var pid) ? pid : 0;
    }

    private static async Task<byte[]?> ReadSessionFile(string filePath)
    {
        if (!File.Exists(filePath))
        {
            return null;
        }
        // the running command may still be writing it
        await using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        using var content = new MemoryStream();
        await stream.CopyToAsync(content);
        return content.ToArray();
    }
}

public class SessionRunStatus
{
    public bool isRunning { get; set; }
    public int? exitCode { get; set; }
    public string stdout { get; set; }
    public string stderr { get; set; }
}

public class SessionFileResponse : ControlResponse
{
    public new byte[] data { get; set; }
}
