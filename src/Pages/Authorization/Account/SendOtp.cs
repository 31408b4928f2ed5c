/*
 * Second step of a two-factor login. Both handlers read the pending user id from session, reload
 * the user and re-run TwoFactorIsEnabled. They redirect to "/non-existent-page" if the id is
 * missing or the check fails. GET fills the form with the confirmed contacts. POST asks the OTP
 * service to send a code and redirects to /verifyotp with the new OTP's id as token, carrying
 * returnUrl along.
 */
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Authorization.Dtos.Otps;
using SeldeLia.DevKit.Authorization.Infrastructure;
using SeldeLia.DevKit.Authorization.Services.Account;
using SeldeLia.DevKit.Authorization.Services.Otps;
using SeldeLia.DevKit.Authorization.Services.Users;
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Web.Blazor.Server.CookieAuthentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.ComponentModel.DataAnnotations;

namespace SeldeLia.DevKit.Authorization.UI.Pages.Authorization.Account;

[AllowAnonymous]
public class SendOtp : AccountPageModel
{
    #region Private Field
    /// <summary>
    /// Services this page needs beyond the base ones.
    /// </summary>
    private readonly IUserService _userService;
    private readonly IOtpService _otpService;
    #endregion

    #region BindProperty
    [BindProperty]
    public SendOtpDto Input { get; set; }
    #endregion

    #region Constructor
    public SendOtp(
        ICookieAuthenticationService cookieAuthenticationService,
        AuthorizationSettings authorizationSettings,
        IAccountService accountService,
        IUserService userService,
        IOtpService otpService)
        : base(cookieAuthenticationService, authorizationSettings, accountService)
    {
        _userService = userService;
        _otpService = otpService;
    }
    #endregion

    #region Page Method
    public async Task<IActionResult> OnGetAsync()
    {
        var userId = GetUserIdFromSession();

        // No session id means the first login step was not completed in this session.
        if (userId.IsNullOrEmptyOrWhiteSpace())
        {
            return LocalRedirect("/non-existent-page");
        }

        var user = await _userService.GetUserById(userId);

        if (!user.IsSuccess)
        {
            ParseResultToViewData(user);

            return Page();
        }

        if (!TwoFactorIsEnabled(user.Value))
        {
            return LocalRedirect("/non-existent-page");
        }

        // Only confirmed contacts are offered as destinations.
        CreateContactsViewData(user.Value);

        // The user id is pre-filled from session.
        Input = new SendOtpDto
        {
            UserId = userId
        };

        return Page();
    }

    public async Task<IActionResult> OnPostAsync([FromQuery] string returnUrl)
    {
        // Overwrites any posted UserId with the session value, so the code is always sent for the
        // user who passed the first step.
        Input.UserId = GetUserIdFromSession();

        if (Input.UserId.IsNullOrEmptyOrWhiteSpace())
        {
            return LocalRedirect("/non-existent-page");
        }

        var user = await _userService.GetUserById(Input.UserId);

        if (!user.IsSuccess)
        {
            ParseResultToViewData(user);

            return Page();
        }

        // The same full two-factor check as the page itself.
        if (!TwoFactorIsEnabled(user.Value))
        {
            return LocalRedirect("/non-existent-page");
        }

        // Contacts are rebuilt before validation, so a redisplayed form still lists them.
        CreateContactsViewData(user.Value);

        // ModelState is checked after the user checks, so a missing session redirects even when
        // the form is invalid.
        if (!ModelState.IsValid)
        {
            ParseModelStateErrorsToViewData(ModelState);

            return Page();
        }

        var sendOtpResult = await _otpService.SendTwoFactorOtp(Input);

        if (!sendOtpResult.IsSuccess)
        {
            ParseResultToViewData(sendOtpResult);

            return Page();
        }

        // The id of the created OTP becomes the token that VerifyOtp loads.
        var redirectUrl = $"/verifyotp?token={Uri.EscapeDataString(sendOtpResult.Value.EntityId.ToString())}";

        // returnUrl follows & because token is the first parameter.
        return Redirect(returnUrl.IsNullOrEmptyOrWhiteSpace() ? redirectUrl : $"{redirectUrl}&returnUrl={Uri.EscapeDataString(returnUrl)}");
    }
    #endregion
}
