/*
 * Registration page. GET shows the form only when registration is enabled. POST validates the
 * input, registers the user through the account service, then either redirects to email
 * confirmation or signs the new user in. Unlike login, no two-factor step is taken here.
 */
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Authorization.Dtos.Account;
using SeldeLia.DevKit.Authorization.Infrastructure;
using SeldeLia.DevKit.Authorization.Services.Account;
using SeldeLia.DevKit.Authorization.Services.Otps;
using SeldeLia.DevKit.Authorization.Services.Users;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Web.Blazor.Server.CookieAuthentication;
using SeldeLia.DevKit.Web.Filters;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.ComponentModel.DataAnnotations;

namespace SeldeLia.DevKit.Authorization.UI.Pages.Authorization.Account;

[AllowAnonymous]
[DoNotLogRequestBody]
public class RegisterModel : AccountPageModel
{
    [BindProperty]
    public RegisterUserDto Input { get; set; }

    public RegisterModel(
        ICookieAuthenticationService cookieAuthenticationService,
        AuthorizationSettings authorizationSettings,
        IAccountService accountService)
        : base(cookieAuthenticationService, authorizationSettings, accountService)
    {
    }

    public async Task<IActionResult> OnGetAsync()
    {
        // With registration disabled, the visitor is sent to "/non-existent-page".
        if (!_authorizationSettings.Settings.EnableRegister)
        {
            return LocalRedirect("/non-existent-page");
        }

        return Page();
    }

    public async Task<IActionResult> OnPostAsync([FromQuery] string returnUrl)
    {
        // Invalid input redisplays the form without calling the service.
        if (!ModelState.IsValid)
        {
            return Page();
        }

        var registerResult = await _accountService.Register(Input);

        if (!registerResult.IsSuccess)
        {
            // A failed registration is reported in ViewData and the form is shown again.
            ParseResultToViewData(registerResult);

            return Page();
        }

        // An account whose email is unconfirmed goes to /verifyotp when forced confirmation is on;
        // otherwise it is signed in straight away.
        if (ShouldConfirmEmail(registerResult))
        {
            return await HandleEmailConfirmation(registerResult.Value, returnUrl);
        }

        return await SignInUser(registerResult.Value.User, returnUrl);
    }
}
