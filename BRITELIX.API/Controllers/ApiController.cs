/*
 * Base for the web controllers that turns an ErrorOr error list into a problem response. The first
 * error picks the HTTP status and title, and the full list is kept in HttpContext.Items for later
 * pipeline code.
 */
using ErrorOr;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace BRITELIX.API.Controllers
{
    public class ApiController : ControllerBase
    {
        protected IActionResult Problem(List<Error> errors)
        {
            // An empty list yields the default problem response, with no status or title supplied.
            if (errors.Count == 0)
            {
                return Problem();
            }

            HttpContext.Items["errors"] = errors;
            return Problem(errors[0]);
        }

        private IActionResult Problem(Error error)
        {
            // Failure shares 400 with Validation, and any unlisted type such as Unexpected becomes
            // 500; e.g. [NotFound "a", Validation "b"] gives 404 titled "a".
            var statusCode = error.Type switch
            {
                ErrorType.Conflict => StatusCodes.Status409Conflict,
                ErrorType.Validation => StatusCodes.Status400BadRequest,
                ErrorType.Forbidden => StatusCodes.Status403Forbidden,
                ErrorType.Unauthorized => StatusCodes.Status401Unauthorized,
                ErrorType.NotFound => StatusCodes.Status404NotFound,
                ErrorType.Failure => StatusCodes.Status400BadRequest,
                _ => StatusCodes.Status500InternalServerError,
            };
            return Problem(statusCode: statusCode, title: error.Description);
        }
    }
}
