/*
 * Builds the ProblemDetails and ValidationProblemDetails bodies that MVC returns for errors,
 * filling a missing status with 500 or 400 respectively. Both create methods copy the caller's
 * fields and then go through one shared defaults step. That step fills a missing title and type
 * from the configured client error mapping, adds a trace id, and attaches any List<Error> stored
 * earlier under the "errors" request item.
 */
using ErrorOr;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Options;
using System.Diagnostics;
using BRITELIX.API.Common.Http;

namespace BRITELIX.API.Common.Errors;

public class BRITELIXProblemDetailsFactory : ProblemDetailsFactory
{
    private readonly ApiBehaviorOptions _apiBehaviorOptions;
    public BRITELIXProblemDetailsFactory(IOptions<ApiBehaviorOptions> apiBehaviorOptions)
    {
        // Keeps the resolved options object so each call can look up ClientErrorMapping by status
        // code.
        _apiBehaviorOptions = apiBehaviorOptions.Value ?? throw new ArgumentNullException(nameof(apiBehaviorOptions));
    }

    public override ProblemDetails CreateProblemDetails(
        HttpContext httpContext,
        int? statusCode = null,
        string? title = null,
        string? type = null,
        string? detail = null,
        string? instance = null)
    {
        // A caller that gives no status gets 500, and the same value is handed to the defaults
        // step.
        statusCode ??= StatusCodes.Status500InternalServerError;
        var problemDetails = new ProblemDetails
        {
            Status = statusCode,
            Title = title,
            Type = type,
            Detail = detail,
            Instance = instance,
        };

        ApplyProblemDetailsDefaults(httpContext, problemDetails, statusCode.Value);

        return problemDetails;
    }

    public override ValidationProblemDetails CreateValidationProblemDetails(
        HttpContext httpContext,
        ModelStateDictionary modelStateDictionary,
        int? statusCode = null,
        string? title = null,
        string? type = null,
        string? detail = null,
        string? instance = null)
    {
        if (modelStateDictionary == null)
        {
            throw new ArgumentNullException(nameof(modelStateDictionary));
        }

        // Validation failures default to 400 instead of 500.
        statusCode ??= StatusCodes.Status400BadRequest;

        var problemDetails = new ValidationProblemDetails(modelStateDictionary)
        {
            Status = statusCode,
            Title = title,
            Type = type,
            Detail = detail,
            Instance = instance,
        };

        if (title != null)
        {
            // For validation problem details, don't overwrite the default title with null.
            problemDetails.Title = title;
        }

        ApplyProblemDetailsDefaults(httpContext, problemDetails, statusCode.Value);

        return problemDetails;
    }

    private void ApplyProblemDetailsDefaults(HttpContext httpContext, ProblemDetails problemDetails, int statusCode)
    {
        problemDetails.Status ??= statusCode;

        // The mapping fills only fields that are still null: a 404 with no title receives the
        // mapped title and link, while a caller-supplied title is kept.
        if (_apiBehaviorOptions.ClientErrorMapping.TryGetValue(statusCode, out var clientErrorData))
        {
            problemDetails.Title ??= clientErrorData.Title;
            problemDetails.Type ??= clientErrorData.Link;
        }

        // The current Activity id wins over the request's TraceIdentifier; with neither, no
        // traceId key is written.
        var traceId = Activity.Current?.Id ?? httpContext?.TraceIdentifier;
        if (traceId != null)
        {
            problemDetails.Extensions["traceId"] = traceId;
        }

        // Picks up the error list placed in the request items under the same key as
        // HttpContextItemKeys.Errors; an item of any other type is ignored.
        if (httpContext?.Items["errors"] is List<Error> errors)
        {
            problemDetails.Extensions["errors"] = errors;
        }
    }
}
