/*
 * Password reset page. GET shows an empty form, and POST passes the bound input to the account
 * service and reports the outcome on the same page. It keeps no session state and never redirects.
 */
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Authorization.Dtos.Account;
using SeldeLia.DevKit.Authorization.Dtos.Otps;
using SeldeLia.DevKit.Authorization.Infrastructure;
using SeldeLia.DevKit.Authorization.Services.Account;
using SeldeLia.DevKit.Authorization.Services.Otps;
using SeldeLia.DevKit.Authorization.Services.Users;
using SeldeLia.DevKit.Web.Blazor.Server.CookieAuthentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace SeldeLia.DevKit.Authorization.UI.Pages.Authorization.Account;

[AllowAnonymous]
public class ResetPassword : AccountPageModel
{
    [BindProperty]
    public ResetUserPasswordDto Input { get; set; }

    public ResetPassword(
        ICookieAuthenticationService cookieAuthenticationService,
        AuthorizationSettings authorizationSettings,
        IAccountService accountService)
        : base(cookieAuthenticationService, authorizationSettings, accountService)
    {
    }

    /// <summary>
    /// Nothing is loaded, so the form starts empty.
    /// </summary>
    public async Task<IActionResult> OnGetAsync()
    {
        return Page();
    }
    
    public async Task<IActionResult> OnPostAsync()
    {
        // Invalid input is redisplayed without calling the service.
        if (!ModelState.IsValid)
        {
            return Page();
        }

        var resetResult = await _accountService.ResetUserPassword(Input);

        // Success and failure are both copied into ViewData, so the same page renders either
        // outcome.
        ParseResultToViewData(resetResult);

        return Page();
    }
}
