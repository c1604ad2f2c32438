/*
 * Wraps ErrorOr's Error factory methods so that every error created through Errors.Common is also
 * written to the shared LoggingProvider.Instance log. Each method takes a code and a description,
 * plus caller details that the compiler fills in at the call site. It formats one log line from
 * these and then returns the Error of the matching kind. Callers should leave the three caller
 * parameters unset, or the log will show whatever they pass instead.
 */
using System.Runtime.CompilerServices;

using ErrorOr;

using BRITELIX.ErrorLogger;

namespace BRITELIX.Entities.Common.Errors
{
    public static class Errors
    {
        public static class Common
        {
            /// <summary>
            /// Read once, when Common is first used, and shared by all six factories.
            /// </summary>
            private static readonly ILoggingProvider _logger = LoggingProvider.Instance;

            /// <summary>
            /// Conflict, like its siblings, returns a plain ErrorOr Error, and the log entry is its
            /// only side effect.
            /// </summary>
            public static Error Conflict(string code, string description, 
                [CallerMemberName] string callingMethod = "", 
                [CallerFilePath] string callingFilePath = "", 
                [CallerLineNumber] int callingFileLineNumber = 0)
            {
                // Only the text after the last backslash of the caller's path is kept, so
                // C:\src\Api\Foo.cs logs as Foo.cs. A path with no backslash gives LastIndexOf -1,
                // so Substring(0) keeps the whole path. The result reads like Foo.cs: Get(): line
                // No: 42 - code: X, description: Y.
                _logger.Error($"{callingFilePath.Substring(callingFilePath.LastIndexOf('\\') + 1)}: " +
                             $"{callingMethod}(): line No: {callingFileLineNumber} - code: {code}, description: {description}");
                return Error.Conflict(code, description);
            }

            public static Error Failure(string code, string description, 
                [CallerMemberName] string callingMethod = "", 
                [CallerFilePath] string callingFilePath = "", 
                [CallerLineNumber] int callingFileLineNumber = 0)
            {
                // Here the null-conditional call skips logging if _logger is null, while the other
                // factories call it directly.
                _logger?.Error($"{callingFilePath.Substring(callingFilePath.LastIndexOf('\\') + 1)}: " +
                              $"{callingMethod}(): line No: {callingFileLineNumber} - code: {code}, description: {description}");
                return Error.Failure(code, description);
            }

            public static Error Forbidden(string code, string description, 
                [CallerMemberName] string callingMethod = "", 
                [CallerFilePath] string callingFilePath = "", 
                [CallerLineNumber] int callingFileLineNumber = 0)
            {
                _logger.Error($"{callingFilePath.Substring(callingFilePath.LastIndexOf('\\') + 1)}: " +
                             $"{callingMethod}(): line No: {callingFileLineNumber} - code: {code}, description: {description}");
                return Error.Forbidden(code, description);
            }

            public static Error NotFound(string code, string description, 
                [CallerMemberName] string callingMethod = "", 
                [CallerFilePath] string callingFilePath = "", 
                [CallerLineNumber] int callingFileLineNumber = 0)
            {
                _logger.Error($"{callingFilePath.Substring(callingFilePath.LastIndexOf('\\') + 1)}: " +
                             $"{callingMethod}(): line No: {callingFileLineNumber} - code: {code}, description: {description}");
                // UserResolverService.FindUserAsync calls NotFound when no User matches the
                // caller's sub.
                return Error.NotFound(code, description);
            }

            public static Error Unauthorized(string code, string description, 
                [CallerMemberName] string callingMethod = "", 
                [CallerFilePath] string callingFilePath = "", 
                [CallerLineNumber] int callingFileLineNumber = 0)
            {
                _logger.Error($"{callingFilePath.Substring(callingFilePath.LastIndexOf('\\') + 1)}: " +
                             $"{callingMethod}(): line No: {callingFileLineNumber} - code: {code}, description: {description}");
                return Error.Unauthorized(code, description);
            }

            public static Error Validation(string code, string description, 
                [CallerMemberName] string callingMethod = "", 
                [CallerFilePath] string callingFilePath = "", 
                [CallerLineNumber] int callingFileLineNumber = 0)
            {
                _logger.Error($"{callingFilePath.Substring(callingFilePath.LastIndexOf('\\') + 1)}: " +
                             $"{callingMethod}(): line No: {callingFileLineNumber} - code: {code}, description: {description}");
                return Error.Validation(code, description);
            }
        }
    }
}
