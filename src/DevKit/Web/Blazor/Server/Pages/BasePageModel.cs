/*
 * Both methods write to ViewData under the ERRORS key as a List<string>, so whichever runs last
 * replaces the other's errors.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.RazorPages;
using SeldeLia.DevKit.Core.Helpers;

namespace SeldeLia.DevKit.Web.Blazor.Server.Pages;

/// <summary>
/// Puts service results and model errors into ViewData, where the _ServerValidationSummary
/// partial shows them.
/// </summary>
public class BasePageModel : PageModel
{
    public const string ERRORS = "Errors";
    public const string SUCCESS_MESSAGE = "SuccessMessage";

    protected void ParseResultToViewData(Result result)
    {
        // A failure's single message is wrapped in a one-item list to match that shape.
        if (result.IsSuccess)
            ViewData[SUCCESS_MESSAGE] = result.Message;
        else
            ViewData[ERRORS] = new List<string> { result.Message };
    }

    protected void ParseModelStateErrorsToViewData(ModelStateDictionary modelState)
    {
        // Errors of all fields are flattened into one list; with none, the list is empty.
        ViewData[ERRORS] = modelState.Values.SelectMany(v => v.Errors).Select(e => e.ErrorMessage).ToList();
    }
}
