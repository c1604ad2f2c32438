/*
 * Keeps one shared logging instance that reads ErrorLogSettings from configuration, builds a
 * Serilog file logger from those values and writes level-specific messages to it, each prefixed
 * with the upper-cased service name. GetConfiguration must run before CreateLogger, which needs
 * the path, file name and size settings it fills in. LogWithCallerDetails formats the caller's
 * file, member and line, then dispatches to Error, Information, Warning or Debug. Exceptions are
 * condensed by GetCleanStackTrace, which keeps the first _stackTraceLimit lines of the trace.
 */
using Microsoft.Extensions.Configuration;
using Serilog;
using Serilog.Events;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;

namespace BRITELIX.ErrorLogger
{
    public sealed class LoggingProvider : ILoggingProvider
    {
        /// <summary>
        /// Stays Error unless GetConfiguration reads a recognised level.
        /// </summary>
        private LogEventLevel _logLevel = LogEventLevel.Error;
        private string _logFilePath;
        private string _logServiceName;
        private string _logFileName;
        private string _logFileMaxSize;
        private string _logFileLimit;
        private string _logTemplate = string.Empty;
        /// <summary>
        /// Has no sinks, so anything written before CreateLogger runs is discarded.
        /// </summary>
        private ILogger _logger = new LoggerConfiguration().CreateLogger();
        /// <summary>
        /// Creates the instance exposed by Instance when the type is first used.
        /// </summary>
        static LoggingProvider()
        {
            _instance = new LoggingProvider();
        }
        private static LoggingProvider _instance;

        public static LoggingProvider Instance
        {
            get { return _instance; }
        }
        /// <summary>
        /// Stays 0 until GetConfiguration runs; with 0, GetCleanStackTrace keeps no trace lines at
        /// all.
        /// </summary>
        private int _stackTraceLimit;
        /// <summary>
        /// Each key falls back to a default when absent. Sizes stay strings and are converted in
        /// CreateLogger, but StackTraceLimit is converted here, so a non-numeric value throws
        /// FormatException at this point.
        /// </summary>
        public void GetConfiguration(IConfiguration configurationService)
        {
            _logFileMaxSize = configurationService["ErrorLogSettings:LogFileMaxSize"] ?? "2097152";
            _logFileLimit = configurationService["ErrorLogSettings:LogFileLimit"] ?? "4";
            _logServiceName = configurationService["ErrorLogSettings:LogServiceName"] ?? "";
            _logFilePath = configurationService["ErrorLogSettings:LogFilePath"] ?? "c:\\seldetra_logs";
            _logFileName = configurationService["ErrorLogSettings:LogFileName"] ?? "all-logs.log";
            _logTemplate = configurationService["ErrorLogSettings:LogTemplate"] ?? "{Timestamp:yyyy-MM-dd HH:mm:ss} [{Level}] {Message}{NewLine}{Exception}";
            var _logConfigLevel = configurationService["ErrorLogSettings:LogLevel"] ?? "error";
            string stackTraceLimit = configurationService["ErrorLogSettings:StackTraceLimit"] ?? "4";
            _stackTraceLimit = Convert.ToInt32(stackTraceLimit);
            // Matching is case-sensitive. An unrecognised value returns early and leaves _logLevel
            // unchanged; because the switch is the last step, no other setting is skipped.
            switch (_logConfigLevel)
            {
                case "error":
                    _logLevel = LogEventLevel.Error;
                    break;
                case "debug":
                    _logLevel = LogEventLevel.Debug;
                    break;
                case "information":
                    _logLevel = LogEventLevel.Information;
                    break;
                case "warning":
                    _logLevel = LogEventLevel.Warning;
                    break;
                default:
                    return;
            }
        }
        /// <summary>
        /// Each call replaces _logger. A non-numeric size or file limit throws from Convert here.
        /// </summary>
        public ILogger CreateLogger()
        {
            string filepath = Path.Combine(CreateLogDirectory(_logFilePath), _logFileName);
            // The same level is both the logger minimum and the file sink restriction. With the
            // defaults, the file rolls once it reaches 2097152 bytes and at most 4 files are kept.
            // shared: true allows several processes to write the same file.
            _logger = new LoggerConfiguration()
                    .MinimumLevel.Is(_logLevel)
                    .WriteTo.Logger(lc => lc.WriteTo.File(
                        new Serilog.Formatting.Display.MessageTemplateTextFormatter(_logTemplate),
                        filepath,
                        restrictedToMinimumLevel: _logLevel,
                        fileSizeLimitBytes: Convert.ToInt64(_logFileMaxSize),
                        shared: true,
                        rollOnFileSizeLimit: true,
                        retainedFileCountLimit: Convert.ToInt32(_logFileLimit)))
                    .CreateLogger();
            return _logger;

        }
        /// <summary>
        /// Returns whatever logger is current, so it changes after CreateLogger.
        /// </summary>
        public ILogger Logger => _logger;
        /// <summary>
        /// CreateDirectory also creates any missing parent folders.
        /// </summary>
        private static string CreateLogDirectory(string filePath)
        {

            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }
            return filePath;
        }
        /// <summary>
        /// The send runs inside a thread-pool task that is awaited, with no cancellation. The
        /// segment goes out as one complete text message.
        /// </summary>
        public async Task NotifyErrorMessage(WebSocket wsServer, ArraySegment<byte> arraySegmentMessage)
        {
            await Task.Run(async () =>
            {
                await wsServer.SendAsync(arraySegmentMessage, WebSocketMessageType.Text, true, CancellationToken.None);
            });
        }

        /// <summary>
        /// With limit 4, a 10-line trace is cut to its first 4 lines, while a 3-line trace is kept
        /// whole. The result has the form "- SERVICE - custom - exception message trace".
        /// </summary>
        public string GetCleanStackTrace(Exception exception, string customMessage = "")
        {
            // A null exception lands here too, thanks to the null-conditional access.
            if (string.IsNullOrEmpty(exception?.StackTrace))
            {
                return "No stack trace available";
            }

            // RemoveEmptyEntries drops blank lines, so they do not count against the limit.
            var lines = exception.StackTrace.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            string PartialLines = string.Empty;

            // check if you want to display less detailed stackTrace
            if (lines.Length > _stackTraceLimit)
            {
                var nLines = lines.Take(_stackTraceLimit);
                PartialLines = string.Join(Environment.NewLine, nLines).Trim();
            }
            else
            {
                PartialLines = exception.StackTrace.ToString().Trim();
            }

            // When a custom message is present, it comes before the exception message, joined by "
            // - ".
            var customMessaheHolder = !string.IsNullOrEmpty(customMessage) ? $"{customMessage} - {exception.Message}" : $"{exception.Message}";

            return $"- {_logServiceName?.ToUpper()} - {customMessaheHolder.Trim()} {PartialLines.Trim()}";


        }

        /// <summary>
        /// Keeps only the text after the last backslash of the caller path; with no backslash,
        /// LastIndexOf returns -1 and the whole path is kept. A message without an exception gives
        /// "File.cs: Method(): line No: 42 -  message". An empty message with a null exception goes
        /// through GetCleanStackTrace and yields "No stack trace available".
        /// </summary>
        public void LogWithCallerDetails(string message, LogEventLevel level = LogEventLevel.Information, Exception exception = null, [CallerMemberName] string callingMethod = "", [CallerFilePath] string callingFilePath = "", [CallerLineNumber] int callingFileLineNumber = 0)
        {
            var errorMesaage = string.Empty;
            if (!string.IsNullOrEmpty(message) && exception == null)
            {
                errorMesaage = $"{callingFilePath.Substring(callingFilePath.LastIndexOf('\\') + 1)}: {callingMethod}(): line No: {callingFileLineNumber} -  {message.Trim()}";
            }
            else
            {
                errorMesaage = $"{callingFilePath.Substring(callingFilePath.LastIndexOf('\\') + 1)}: {callingMethod}(): line No: {callingFileLineNumber} {GetCleanStackTrace(exception, message)}";
            }
            // Fatal and Verbose reach the default branch and are written as Information.
            switch (level)

            {
                case LogEventLevel.Error:
                    Error(errorMesaage);
                    break;
                case LogEventLevel.Information:
                    Information(errorMesaage);

                    break;
                case LogEventLevel.Warning:
                    Warning(errorMesaage);
                    break;
                case LogEventLevel.Debug:
                    Debug(errorMesaage);

                    break;
                default:
                    Information(errorMesaage);
                    break;

            }

        }
        /// <summary>
        /// With an exception, the message becomes the custom text inside GetCleanStackTrace, which
        /// adds the service prefix itself.
        /// </summary>
        public void Error(string message, Exception exception = null)
        {
            if (exception != null)
            {
                _logger.Error(GetCleanStackTrace(exception, message));
                return;
            }
            _logger.Error(PrefixServiceName(message));

        }
        public void Debug(string message)
        {
            _logger.Debug(PrefixServiceName(message));
        }
        public void Information(string message)
        {
            _logger.Information(PrefixServiceName(message));
        }
        public void Warning(string message)
        {
            _logger.Warning(PrefixServiceName(message));
        }
        /// <summary>
        /// An empty or null service name gives "-  - message".
        /// </summary>
        private string PrefixServiceName(string errorMessage)
        {
            return "- " + _logServiceName?.ToUpper() + " - " + errorMessage;
        }
    }
}
