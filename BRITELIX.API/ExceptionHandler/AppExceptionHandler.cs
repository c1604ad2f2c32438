/*
 * Two exception handlers that write a problem-style JSON body: one handles only
 * BadHttpRequestException, and the other handles anything that reaches it. Each logs the
 * exception, chooses a status, looks up its standard reason phrase, and writes a title, status,
 * trace id and a single error entry. DependencyInjection registers the bad-request handler first,
 * so it sees each exception before the general one.
 */
using BRITELIX.ErrorLogger;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Hosting;
using System;
using System.Net;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace BRITELIX.API.ExceptionHandler
{
    public class AppExceptionHandler(IWebHostEnvironment env) : IExceptionHandler
    {
        private readonly IWebHostEnvironment _env = env;
        private static ILoggingProvider _logger = LoggingProvider.Instance;
        public async ValueTask<bool> TryHandleAsync(HttpContext httpContext, Exception exception, CancellationToken cancellationToken)
        {
            _logger.Error(null, exception);
            // A response status still at 200 is reported as 500; any other status already set,
            // e.g. 404, is kept.
            var status = httpContext.Response.StatusCode == 200 ? (int)HttpStatusCode.InternalServerError : httpContext.Response.StatusCode;
            var description = ReasonPhrases.GetReasonPhrase(status);

            var response = new
            {
                type = "https://tools.ietf.org/html/rfc9110#section-15.6.1",
                title = description,
                status = status,
                traceId = httpContext.TraceIdentifier,
                errors = new[]
                    {
                        new {
                            // The exception message appears only in the Development environment;
                            // elsewhere the description repeats the reason phrase, e.g. "Internal
                            // Server Error".
                            code = "INTERNAL_SERVER_ERROR",
                            description = _env.IsDevelopment() ? exception.Message : description,
                            numType = status,
                            type = 4,
                        }
                    }
            };
            httpContext.Response.ContentType = "application/json";
            // Status and content type are set before the body is written, because headers cannot
            // change once the response has started.
            httpContext.Response.StatusCode = status;
            await httpContext.Response.WriteAsJsonAsync(response, new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            }, cancellationToken);
            // Returning true ends the handler chain, so no handler registered after this one runs.
            return true;
        }
    }
}

namespace BRITELIX.API.ExceptionHandler
{
    public class BadRequestExceptionHandler : IExceptionHandler
    {
         private static ILoggingProvider _logger = LoggingProvider.Instance;
        public async ValueTask<bool> TryHandleAsync(
            HttpContext httpContext,
            Exception exception,
            CancellationToken cancellationToken)
        {
            // Any other exception returns false and is left to the next registered handler.
            if (exception is not BadHttpRequestException badRequestException)
            {
                return false;
            }
            _logger.Error(null, exception);
            // The status comes from the exception itself, e.g. 400 or 413, not from the current
            // response.
            var status = badRequestException.StatusCode;
            var description = ReasonPhrases.GetReasonPhrase(status);

            var response = new
            {
                type = "https://tools.ietf.org/html/rfc9110#section-15.5.1",
                title = description,
                status = status,
                traceId = httpContext.TraceIdentifier,
                errors = new[]
                    {
                        new {
                            // Here the exception message is included in every environment.
                            code = "BAD_REQUEST",
                            description = exception.Message,
                            numType = status,
                            type = 4,
                        }
                    }
            };
            httpContext.Response.ContentType = "application/json";
            httpContext.Response.StatusCode = status;
            await httpContext.Response.WriteAsJsonAsync(response, new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            }, cancellationToken);
            return true;
        }
    }
}
