/*
 * Reads and sets the current language through the language web bridge under web/language, for the
 * administrator-or-standard policy.
 */
using ErrorOr;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using BRITELIX.BusinessLogic.IWebBridge;
using BRITELIX.Entities.Constants;

namespace BRITELIX.API.Controllers
{
    [Route("web/language")]
    [Authorize(Policy = nameof(UserRole.AdministratorOrStandard))]
    public class LanguageController : ApiController
    {
        private readonly ILanguageWebBridge _languageWebBridge;

        public LanguageController(ILanguageWebBridge languageWebBridge)
        {
            _languageWebBridge = languageWebBridge;
        }

        [HttpGet]
        [Route("")]
        public async Task<IActionResult> GetLanguage(CancellationToken cancellationToken)
        {
            ErrorOr<string> resp = await _languageWebBridge.GetLanguage(cancellationToken);

            // The method groups act like the lambdas in SetLanguage: Ok wraps the language string
            // in a 200, and Problem resolves to the base controller's error-list overload.
            return resp.Match(Ok, Problem);
        }
        
        [HttpPost]
        [Route("")]
        public async Task<IActionResult> SetLanguage([FromQuery] string lang, CancellationToken cancellationToken)
        {
            // lang comes from the query string and goes to the bridge without checks here; success
            // returns the bridge's boolean.
            ErrorOr<bool> resp = await _languageWebBridge.SetLanguage(lang, cancellationToken);

            return resp.Match(response => Ok(response), errors => Problem(errors));
        }
    }
}
