/*
 * Declares a logging contract: building a Serilog logger, level-specific writes, writes tagged
 * with the caller's file, member and line, condensing exception stack traces, and sending a
 * message over a WebSocket.
 */
using Serilog;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;

namespace BRITELIX.ErrorLogger
{
    public interface ILoggingProvider
    {
        ILogger CreateLogger();
        /// <summary>
        /// The compiler fills the three caller parameters at each call site, so callers pass only
        /// message, level and exception.
        /// </summary>
        void LogWithCallerDetails(string message, Serilog.Events.LogEventLevel level = Serilog.Events.LogEventLevel.Information, Exception exception = null, [CallerMemberName] string callingMethod = "", [CallerFilePath] string callingFilePath = "", [CallerLineNumber] int callingFileLineNumber = 0);
        Task NotifyErrorMessage(WebSocket wsServer, ArraySegment<byte> arraySegmentMessage);
        string GetCleanStackTrace(Exception exception, string customMessage = "");
        void Error(string message, Exception exception = null);
        void Debug(string message);
        void Information(string message);
        void Warning(string message);
    }
}
