/*
 * Last step of both the login OTP flow and contact confirmation. GET finds the user from the
 * session id, or from the signed-in user when the session has none. It then loads the OTP named by
 * token and shows the page only if VerifyOtpIsEnabled allows that pair. POST checks the entered
 * code through the OTP service, clears the session id on success and signs in the user returned by
 * the verification.
 */
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Authorization.Dtos.Otps;
using SeldeLia.DevKit.Authorization.Helpers;
using SeldeLia.DevKit.Authorization.Infrastructure;
using SeldeLia.DevKit.Authorization.Services.Account;
using SeldeLia.DevKit.Authorization.Services.Otps;
using SeldeLia.DevKit.Authorization.Services.Users;
using SeldeLia.DevKit.Core.Extensions;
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
public class VerifyOtp : AccountPageModel
{
    #region Private Field
    private readonly IUserService _userService;
    private readonly IOtpService _otpService;
    /// <summary>
    /// Supplies the user id when no login is pending in session.
    /// </summary>
    private readonly ICurrentUser _currentUser;
    #endregion

    #region BindProperty
    [BindProperty]
    public VerifyOtpDto Input { get; set; }
    #endregion

    #region Constructor
    public VerifyOtp(
        ICookieAuthenticationService cookieAuthenticationService,
        AuthorizationSettings authorizationSettings,
        IAccountService accountService,
        IUserService userService,
        IOtpService otpService,
        ICurrentUser currentUser)
        : base(cookieAuthenticationService, authorizationSettings, accountService)
    {
        _userService = userService;
        _otpService = otpService;
        _currentUser = currentUser;
    }
    #endregion

    #region Page Method
    /// <summary>
    /// token holds the OTP id produced by HandleEmailConfirmation or SendOtp.
    /// </summary>
    public async Task<IActionResult> OnGetAsync([FromQuery] string token)
    {
        var otpId = token;

        // Both a user and an OTP id are needed; without either, the visitor is redirected.
        if (GetUserId().IsNullOrEmptyOrWhiteSpace() || otpId.IsNullOrEmptyOrWhiteSpace())
        {
            return LocalRedirect("/non-existent-page");
        }

        // GetUserId is evaluated again here, reading the session afresh.
        var getUserResult = await _userService.GetUserById(GetUserId());

        if (!getUserResult.IsSuccess)
        {
            ParseResultToViewData(getUserResult);

            return Page();
        }

        var otp = await _otpService.GetOtpById(otpId);

        if (!otp.IsSuccess)
        {
            ParseResultToViewData(otp);

            return Page();
        }

        // Refuses codes that no longer apply, for example an email confirmation code once the
        // email is confirmed.
        if (!VerifyOtpIsEnabled(getUserResult.Value, otp.Value))
        {
            return LocalRedirect("/non-existent-page");
        }

        // The view shows the contact stored on the OTP.
        CreateContactViewData(otp.Value.Contact);

        return Page();
    }

    /// <summary>
    /// contact is bound from the request, not read from the OTP, and is only used to redisplay the
    /// page.
    /// </summary>
    public async Task<IActionResult> OnPostAsync([FromQuery] string token, [FromQuery] string returnUrl, string contact)
    {
        var otpId = token;

        // Set before validation so every redisplay keeps it.
        CreateContactViewData(contact);

        if (!ModelState.IsValid)
        {
            ParseModelStateErrorsToViewData(ModelState);

            return Page();
        }

        var verifyOtpResult = await _otpService.VerifyOtp(otpId, Input);

        if (!verifyOtpResult.IsSuccess)
        {
            ParseResultToViewData(verifyOtpResult);

            return Page();
        }

        // The session id is removed only after success, so a wrong code can be retried.
        RemoveUserIdSession();

        // The user signed in is the one returned by the verification.
        return await SignInUser(verifyOtpResult.Value.User, returnUrl);
    }
    #endregion

    #region Private Method
    /// <summary>
    /// Prefers the session id set during login and falls back to the signed-in user's id otherwise.
    /// </summary>
    private string GetUserId()
    {
        var userId = GetUserIdFromSession();

        if (userId.IsNullOrEmptyOrWhiteSpace())
        {
            userId = _currentUser.GetUserId();
        }

        return userId;
    }
    #endregion
}
