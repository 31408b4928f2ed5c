/*
 * Password login page. GET shows the form only when login is enabled in the settings. POST
 * validates the bound input and asks the account service to log in. It then hands off to the base
 * class to confirm the email, start two-factor, or sign the user in.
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
public class LoginModel : AccountPageModel
{
    /// <summary>
    /// Filled from the posted form on POST.
    /// </summary>
    [BindProperty]
    public UserLoginDto Input { get; set; }

    public LoginModel(
        ICookieAuthenticationService cookieAuthenticationService,
        AuthorizationSettings authorizationSettings,
        IAccountService accountService)
        : base(cookieAuthenticationService, authorizationSettings, accountService)
    {
    }

    public async Task<IActionResult> OnGetAsync()
    {
        // With login disabled, the visitor is sent to "/non-existent-page" instead of seeing the
        // form.
        if (!_authorizationSettings.Settings.EnableLogin)
        {
            return LocalRedirect("/non-existent-page");
        }

        return Page();
    }

    public async Task<IActionResult> OnPostAsync([FromQuery] string returnUrl)
    {
        // Validation errors stay in ModelState and are shown on the redisplayed form; the service
        // is not called.
        if (!ModelState.IsValid)
        {
            return Page();
        }

        var loginResult = await _accountService.Login(Input);

        if (!loginResult.IsSuccess)
        {
            // Service failures are copied into ViewData for the page to show.
            ParseResultToViewData(loginResult);

            return Page();
        }

        // Example: a user with two-factor on and an unconfirmed email under forced confirmation
        // goes to /verifyotp, not /sendotp.
        if (ShouldConfirmEmail(loginResult))
        {
            return await HandleEmailConfirmation(loginResult.Value, returnUrl);
        }

        if (ShouldPerformTwoFactorLogin(loginResult))
        {
            return await HandleTwoFactor(loginResult.Value.User, returnUrl);
        }

        return await SignInUser(loginResult.Value.User, returnUrl);
    }
}
