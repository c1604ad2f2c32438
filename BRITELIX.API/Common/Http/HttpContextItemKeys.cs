/*
 * Holds the HttpContext.Items key under which request errors are stored.
 */
namespace BRITELIX.API.Common.Http;

public static class HttpContextItemKeys
{
    public const string Errors = "errors";
}
