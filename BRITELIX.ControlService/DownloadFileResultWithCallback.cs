/*
 * A file result that sets the content type and, when a name is given, an attachment
 * Content-Disposition header. It then hands the raw response body stream to a caller-supplied
 * callback, which writes the download directly.
 */
using Microsoft.AspNetCore.Mvc;

namespace BRITELIX.ControlService
{
    public class DownloadFileResultWithCallback(string contentType, Func<Stream, ActionContext, Task> callback) : FileResult(contentType)
    {
        /// <summary>
        /// A null callback fails when the result is constructed, not later when the result runs.
        /// </summary>
        private readonly Func<Stream, ActionContext, Task> _callback = callback ?? throw new ArgumentNullException(nameof(callback));

        public required string FileDownloadName { get; set; }

        public override async Task ExecuteResultAsync(ActionContext context)
        {
            var response = context.HttpContext.Response;
            response.ContentType = ContentType;

            if (!string.IsNullOrEmpty(FileDownloadName))
            {
                response.Headers.Append("Content-Disposition", $"attachment; filename={FileDownloadName}");
            }

            await _callback(response.Body, context);
        }
    }
}
