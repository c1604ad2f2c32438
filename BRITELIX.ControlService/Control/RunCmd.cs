using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;
using BRITELIX.ControlService.Constants;
using BRITELIX.ControlService.Helpers;
using BRITELIX.ControlService.Model;
using BRITELIX.ErrorLogger;
using Serilog.Events;

namespace BRITELIX.ControlService.Control;

/// <summary>
/// Runs a command line through the shell for a session; the session folder keeps its id, pid, command log, stdout and stderr
/// </summary>
public class RunCmd
{
    private static readonly LoggingProvider _logger = LoggingProvider.Instance;

    // the sessions started by this service, for the session status, abort and delete
    internal static readonly ConcurrentDictionary<string, RunCmd> Sessions = new();

    private readonly RunCmdCallbacks _callbacks;
    private readonly RunCmdStreams _streams;
    private StreamWriter? CmdLog;
    private StreamWriter? StandardOutputStream;
    private StreamWriter? StandardErrorStream;
    private readonly StringBuilder StandardOutputText = new();
    private readonly StringBuilder StandardErrorText = new();
    private readonly object _cmdLogLock = new();

    public string SessionId { get; }
    public Process? Process { get; private set; }
    public int? ExitCode { get; private set; }

    private RunCmd(string sessionId, RunCmdCallbacks? callbacks, RunCmdStreams? streams)
    {
        SessionId = sessionId;
        _callbacks = callbacks ?? new RunCmdCallbacks();
        _streams = streams ?? new RunCmdStreams();
    }

    /// <summary>
    /// Runs commandWithArguments through the shell (default /bin/bash) in workingDir; waits for its end and returns its stdout as data,
    /// or, with waitForExit false, returns once it started and lets the shell write stdout/stderr to the session folder itself
    /// </summary>
    public static (bool, ControlResponse) Execute(
        string sessionId,
        string? shell = null,
        string? commandWithArguments = null,
        string? workingDir = null,
        RunCmdCallbacks? callbacks = null,
        RunCmdStreams? streams = null,
        bool waitForExit = true)
    {
        var runCmd = new RunCmd(sessionId, callbacks, streams);
        try
        {
            return runCmd.Run(shell ?? "/bin/bash", commandWithArguments ?? "", workingDir, waitForExit);
        }
        catch (Exception ex)
        {
            var message = string.Format(LogMessages.ErrorExecutingCommand, sessionId, ex.Message);
            _logger.LogWithCallerDetails(message, LogEventLevel.Error);
            runCmd.WriteToCmdLog(message);
            runCmd.CloseFiles();
            return (false, new ControlResponse { sessionId = sessionId, status = "error", message = message });
        }
    }

    private (bool, ControlResponse) Run(string shell, string commandWithArguments, string? workingDir, bool waitForExit)
    {
        Fire(_callbacks.OnRunCmdStarting);
        if (!string.IsNullOrEmpty(workingDir) && !Directory.Exists(workingDir))
        {
            var notFound = string.Format(LogMessages.WorkingDirectoryNotFound, workingDir);
            _logger.LogWithCallerDetails(notFound, LogEventLevel.Error);
            return (false, new ControlResponse { sessionId = SessionId, status = "error", message = notFound });
        }

        var sessionDir = Session.SessionDir(SessionId, true);
        File.WriteAllText(Path.Combine(sessionDir, App.SESSSIONID_FILE_NAME), SessionId);
        CmdLog = OpenSessionFile(sessionDir, App.CMD_FILE_NAME);
        WriteToCmdLog(string.Format(LogMessages.CommandExecutionStarted, shell, commandWithArguments, workingDir));

        var startInfo = new ProcessStartInfo(shell)
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = waitForExit,
            RedirectStandardError = waitForExit,
            StandardInputEncoding = _streams.StandardInEncoding,
            WorkingDirectory = workingDir ?? "",
        };
        startInfo.ArgumentList.Add("-c");
        startInfo.ArgumentList.Add(waitForExit
            ? commandWithArguments
            : $"exec >>{ShellQuote(Path.Combine(sessionDir, App.STDOUT_FILE_NAME))} 2>>{ShellQuote(Path.Combine(sessionDir, App.STDERR_FILE_NAME))}; {commandWithArguments}");

        Process = new Process { StartInfo = startInfo, EnableRaisingEvents = !waitForExit };
        if (waitForExit)
        {
            StandardOutputStream = OpenSessionFile(sessionDir, App.STDOUT_FILE_NAME);
            StandardErrorStream = OpenSessionFile(sessionDir, App.STDERR_FILE_NAME);
            Process.OutputDataReceived += (_, e) => { if (e.Data != null) WriteToStandardOut(e.Data); };
            Process.ErrorDataReceived += (_, e) => { if (e.Data != null) WriteToStandardError(e.Data); };
        }
        else
        {
            Process.Exited += (_, _) => FinishExecute();
        }

        Sessions[SessionId] = this;
        Fire(_callbacks.OnProcessStarting);
        Process.Start();
        File.WriteAllText(Path.Combine(sessionDir, App.PID_FILE_NAME), Process.Id.ToString());
        WriteToCmdLog(string.Format(LogMessages.ProcessStarted, Process.Id));
        if (waitForExit)
        {
            Process.BeginOutputReadLine();
            Process.BeginErrorReadLine();
        }
        WriteToStandardInput();
        Fire(_callbacks.OnProcessStarted);
        Fire(_callbacks.OnRunCmdStarted);

        if (!waitForExit)
        {
            return (true, new ControlResponse { sessionId = SessionId, status = "success", message = string.Format(LogMessages.ProcessStarted, Process.Id) });
        }

        Process.WaitForExit();
        FinishExecute();
        var success = ExitCode == 0;
        var stderr = StandardErrorText.ToString().Trim();
        return (success, new ControlResponse
        {
            sessionId = SessionId,
            status = success ? "success" : "error",
            message = success || string.IsNullOrEmpty(stderr) ? string.Format(LogMessages.ProcessFinished, Process.Id, ExitCode) : stderr,
            data = StandardOutputText.ToString(),
        });
    }

    private void WriteToStandardInput()
    {
        if (_streams.StdInStreamReader != null)
        {
            var text = _streams.StdInStreamReader.ReadToEnd();
            Process!.StandardInput.Write(text);
            WriteToCmdLog(string.Format(LogMessages.StandardInputTransferred, text.Length));
        }
        Process!.StandardInput.Close();
    }

    private void WriteToStandardOut(string line)
    {
        lock (StandardOutputText)
        {
            StandardOutputText.AppendLine(line);
            try
            {
                StandardOutputStream?.WriteLine(line);
                _streams.StdOutStreamWriter?.WriteLine(line);
            }
            catch (Exception ex)
            {
                _logger.LogWithCallerDetails(string.Format(LogMessages.ErrorWritingToStdOutFile, ex.Message), LogEventLevel.Error);
            }
        }
        if (_streams.StdOutLog)
        {
            _logger.LogWithCallerDetails($"{SessionId}: {line}");
        }
        if (_streams.StdOutLogToConsole)
        {
            Console.WriteLine(line);
        }
    }

    private void WriteToStandardError(string line)
    {
        lock (StandardErrorText)
        {
            StandardErrorText.AppendLine(line);
            try
            {
                StandardErrorStream?.WriteLine(line);
            }
            catch (Exception ex)
            {
                _logger.LogWithCallerDetails(string.Format(LogMessages.ErrorWritingToStdErrFile, ex.Message), LogEventLevel.Error);
            }
        }
        if (_streams.StdErrLog)
        {
            _logger.LogWithCallerDetails($"{SessionId}: {line}", LogEventLevel.Warning);
        }
    }

    private void WriteToCmdLog(string line)
    {
        try
        {
            lock (_cmdLogLock)
            {
                CmdLog?.WriteLine($"{DateTime.UtcNow:O} {line}");
            }
        }
        catch (Exception ex)
        {
            _logger.LogWithCallerDetails(string.Format(LogMessages.ErrorWritingToCmdLog, ex.Message), LogEventLevel.Error);
        }
    }

    private void FinishExecute()
    {
        try
        {
            ExitCode = Process!.ExitCode;
            WriteToCmdLog(string.Format(LogMessages.ProcessFinished, Process.Id, ExitCode));
            Fire(_callbacks.OnProcessExited);
            CloseFiles();
            Fire(_callbacks.OnRunCmdFinished);
        }
        catch (Exception ex)
        {
            _logger.LogWithCallerDetails(string.Format(LogMessages.ErrorFinishingExecution, ex.Message), LogEventLevel.Error);
        }
    }

    private void CloseFiles()
    {
        lock (_cmdLogLock)
        {
            CmdLog?.Dispose();
        }
        StandardOutputStream?.Dispose();
        StandardErrorStream?.Dispose();
    }

    private void Fire(Delegate? callback)
    {
        try
        {
            callback?.DynamicInvoke(this);
        }
        catch (Exception ex)
        {
            _logger.LogWithCallerDetails(string.Format(LogMessages.ErrorExecutingCommand, SessionId, ex.Message), LogEventLevel.Error);
        }
    }

    private static StreamWriter OpenSessionFile(string sessionDir, string fileName)
    {
        var stream = new FileStream(Path.Combine(sessionDir, fileName), FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
        return new StreamWriter(stream) { AutoFlush = true };
    }

    private static string ShellQuote(string value) => "'" + value.Replace("'", "'\\''") + "'";
}
