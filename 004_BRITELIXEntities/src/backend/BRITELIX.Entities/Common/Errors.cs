using System.Runtime.CompilerServices;

using ErrorOr;

using BRITELIX.ErrorLogger;

namespace BRITELIX.Entities.Common.Errors
{
    public static class Errors
    {
        public static class Common
        {
            private static readonly ILoggingProvider _logger = LoggingProvider.Instance;

            public static Error Conflict(string errorCode, string errorDesc, 
                [CallerMemberName] string callingMethod = "", 
                [CallerFilePath] string callingFilePath = "", 
                [CallerLineNumber] int callingFileLineNumber = 0)
            {
                _logger.Error($"{callingFilePath.Substring(callingFilePath.LastIndexOf('\\') + 1)}: " +
                             $"{callingMethod}(): line No: {callingFileLineNumber} - code: {errorCode}, description: {errorDesc}");
                return Error.Conflict(errorCode, errorDesc);
            }

            public static Error Failure(string errorCode, string errorDesc, 
                [CallerMemberName] string callingMethod = "", 
                [CallerFilePath] string callingFilePath = "", 
                [CallerLineNumber] int callingFileLineNumber = 0)
            {
                _logger?.Error($"{callingFilePath.Substring(callingFilePath.LastIndexOf('\\') + 1)}: " +
                              $"{callingMethod}(): line No: {callingFileLineNumber} - code: {errorCode}, description: {errorDesc}");
                return Error.Failure(errorCode, errorDesc);
            }

            public static Error Forbidden(string errorCode, string errorDesc, 
                [CallerMemberName] string callingMethod = "", 
                [CallerFilePath] string callingFilePath = "", 
                [CallerLineNumber] int callingFileLineNumber = 0)
            {
                _logger.Error($"{callingFilePath.Substring(callingFilePath.LastIndexOf('\\') + 1)}: " +
                             $"{callingMethod}(): line No: {callingFileLineNumber} - code: {errorCode}, description: {errorDesc}");
                return Error.Forbidden(errorCode, errorDesc);
            }

            public static Error NotFound(string errorCode, string errorDesc, 
                [CallerMemberName] string callingMethod = "", 
                [CallerFilePath] string callingFilePath = "", 
                [CallerLineNumber] int callingFileLineNumber = 0)
            {
                _logger.Error($"{callingFilePath.Substring(callingFilePath.LastIndexOf('\\') + 1)}: " +
                             $"{callingMethod}(): line No: {callingFileLineNumber} - code: {errorCode}, description: {errorDesc}");
                return Error.NotFound(errorCode, errorDesc);
            }

            public static Error Unauthorized(string errorCode, string errorDesc, 
                [CallerMemberName] string callingMethod = "", 
                [CallerFilePath] string callingFilePath = "", 
                [CallerLineNumber] int callingFileLineNumber = 0)
            {
                _logger.Error($"{callingFilePath.Substring(callingFilePath.LastIndexOf('\\') + 1)}: " +
                             $"{callingMethod}(): line No: {callingFileLineNumber} - code: {errorCode}, description: {errorDesc}");
                return Error.Unauthorized(errorCode, errorDesc);
            }

            public static Error Validation(string errorCode, string errorDesc, 
                [CallerMemberName] string callingMethod = "", 
                [CallerFilePath] string callingFilePath = "", 
                [CallerLineNumber] int callingFileLineNumber = 0)
            {
                _logger.Error($"{callingFilePath.Substring(callingFilePath.LastIndexOf('\\') + 1)}: " +
                             $"{callingMethod}(): line No: {callingFileLineNumber} - code: {errorCode}, description: {errorDesc}");
                return Error.Validation(errorCode, errorDesc);
            }
        }
    }
}
