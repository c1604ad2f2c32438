/*
 * Turns an Error from a reply into an ErrorOr.Error by looking up a factory by error code in a
 * static table and falling back to Failure when the code is not in the table.
 */
using ErrorOr;
using static BRITELIX.Entities.Common.Errors.Errors.Common;

namespace BRITELIX.Entities.Dtos.PyReaderResponses;

public class PyReaderErrorHandler
{
    /// <summary>
    /// Keys are error codes, and each factory takes code, description, root cause, error source and
    /// status code; only one code is mapped, to Validation.
    /// </summary>
    private static readonly Dictionary<string, Func<string, string, string, string, int, ErrorOr.Error>> Handlers =
        new Dictionary<string, Func<string, string, string, string, int, ErrorOr.Error>>
        {
            { "pyReader_insufficientDataPoints", (code, description, rootCause, errorSource, statusCode)
                => Validation(code, description, rootCause, errorSource, statusCode) },
        };

    public static ErrorOr.Error Handle(Error? error)
    {
        var errorCode = error?.Code ?? "UnknownError";
        var errorMessage = error?.Message ?? "An unknown error occurred.";

        // Root cause and error source are passed empty and the status code as 0; for example, a
        // null error becomes code "UnknownError" with the default message and goes to Failure.
        return Handlers.GetValueOrDefault(errorCode, Failure)(errorCode, errorMessage, "", "", 0);
    }
}
