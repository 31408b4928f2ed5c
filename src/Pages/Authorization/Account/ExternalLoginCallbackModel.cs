/*
 * Finishes an external sign-in. It reads the email claim from the principal on the request and
 * logs that email in, or registers it, without a password. It then follows the same order as the
 * password login: email confirmation, then two-factor, then cookie sign-in.
 */
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Authorization.Infrastructure;
using SeldeLia.DevKit.Authorization.Services.Account;
using SeldeLia.DevKit.Authorization.Services.Otps;
using SeldeLia.DevKit.Authorization.Services.Users;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Web.Blazor.Server.CookieAuthentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Security.Claims;

namespace SeldeLia.DevKit.Authorization.UI.Pages.Authorization.Account;

[AllowAnonymous]
public class ExternalLoginCallbackModel : AccountPageModel
{
    public ExternalLoginCallbackModel(
        ICookieAuthenticationService cookieAuthenticationService, 
        AuthorizationSettings authorizationSettings,
        IAccountService accountService) 
        : base(cookieAuthenticationService, authorizationSettings, accountService)
    {
    }

    /// <summary>
    /// returnUrl defaults to empty, which the base helpers treat as no return address.
    /// </summary>
    public async Task<IActionResult> OnGet([FromQuery] string returnUrl = "")
    {
        // Only the first email claim is used.
        var emailClaim = User.Claims.FirstOrDefault(c => c.Type == ClaimTypes.Email);

        if (emailClaim is null)
        {
            // Without an email no account can be matched, so the page shows the error instead of
            // redirecting.
            ParseResultToViewData(Result.Failure("The external sign-in gave no email."));

            return Page();
        }

        var loginResult = await _accountService.LoginOrRegisterWithoutPassword(emailClaim.Value);

        if (!loginResult.IsSuccess)
        {
            ParseResultToViewData(loginResult);

            return Page();
        }

        // Email confirmation is checked before two-factor, so a single request never takes both
        // paths.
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
