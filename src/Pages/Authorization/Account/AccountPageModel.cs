/*
 * Shared base for the account pages. After a login or registration it decides whether the user
 * must confirm an email first, pass two-factor, or be signed in at once, and it builds the
 * matching redirect. The pending user id travels between these pages in session under one key.
 * HandleEmailConfirmation and HandleTwoFactor store it, SendOtp and VerifyOtp read it, and
 * VerifyOtp removes it after a successful code check. The ViewData helpers expose contacts to the
 * OTP pages.
 */
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Authorization.Domain.Users;
using SeldeLia.DevKit.Authorization.Dtos.Account;
using SeldeLia.DevKit.Authorization.Dtos.Otps;
using SeldeLia.DevKit.Authorization.Dtos.Users;
using SeldeLia.DevKit.Authorization.Infrastructure;
using SeldeLia.DevKit.Authorization.Services.Account;
using SeldeLia.DevKit.Authorization.Services.Otps;
using SeldeLia.DevKit.Authorization.Services.Users;
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Web.Blazor.Server.CookieAuthentication;
using SeldeLia.DevKit.Web.Blazor.Server.Pages;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Security.Claims;

namespace SeldeLia.DevKit.Authorization.UI.Pages.Authorization.Account;

[AllowAnonymous]
public class AccountPageModel : BasePageModel
{
    #region Constants
    /// <summary>
    /// Session key that holds the id of a user who has passed the first login step but is not yet
    /// signed in.
    /// </summary>
    private const string TWO_FACTOR_USER_ID = "TwoFactorUserId";
    /// <summary>
    /// ViewData keys the OTP pages use to show the confirmed mobile, the confirmed email and the
    /// single target contact.
    /// </summary>
    private const string MOBILE = "Mobile";
    private const string EMAIL = "Email";
    private const string CONTACT = "Contact";
    #endregion

    #region Protected Field
    protected readonly ICookieAuthenticationService _cookieAuthenticationService;
    protected readonly AuthorizationSettings _authorizationSettings;
    protected readonly IAccountService _accountService;
    #endregion

    #region Constructor
    public AccountPageModel(
        ICookieAuthenticationService cookieAuthenticationService,
        AuthorizationSettings authorizationSettings,
        IAccountService accountService)
    {
        _cookieAuthenticationService = cookieAuthenticationService;
        _authorizationSettings = authorizationSettings;
        _accountService = accountService;
    }
    #endregion

    #region Protected Method
    /// <summary>
    /// Remembers the user in session and sends the browser to /verifyotp, with the id of the OTP
    /// from the authentication result as token. A returnUrl is appended with &amp; because token is
    /// already the first query parameter.
    /// </summary>
    protected async Task<IActionResult> HandleEmailConfirmation(
        GetAuthenticationDto userAuthenticationDto,
        string returnUrl)
    {
        SetUserIdSession(userAuthenticationDto.User.Id);

        var redirectUrl = $"/verifyotp?token={Uri.EscapeDataString(userAuthenticationDto.Otp.Id)}";

        return Redirect(returnUrl.IsNullOrEmptyOrWhiteSpace() ? redirectUrl : $"{redirectUrl}&returnUrl={Uri.EscapeDataString(returnUrl)}");
    }

    /// <summary>
    /// Remembers the user and sends them to /sendotp to choose where the code goes. Here returnUrl
    /// is the first parameter, so it follows ?; for example, returnUrl "/a b" gives
    /// /sendotp?returnUrl=%2Fa%20b.
    /// </summary>
    protected async Task<IActionResult> HandleTwoFactor(
        GetUserDto user,
        string returnUrl)
    {
        SetUserIdSession(user.Id);

        var redirectUrl = $"/sendotp";

        return LocalRedirect(returnUrl.IsNullOrEmptyOrWhiteSpace() ? redirectUrl : $"{redirectUrl}?returnUrl={Uri.EscapeDataString(returnUrl)}");
    }

    protected async Task<IActionResult> SignInUser(
        GetUserDto user,
        string returnUrl)
    {
        // The email is passed as both the second and third arguments, and true as the last one.
        await _cookieAuthenticationService.SignInAsync(user.Id, user.Email, user.Email, user.Roles, true);

        // An empty or whitespace returnUrl falls back to the application root.
        return LocalRedirect(returnUrl.IsNullOrEmptyOrWhiteSpace() ? Url.Content("~/") : returnUrl);
    }

    /// <summary>
    /// Used by SendOtp. All four conditions must hold, including at least one confirmed contact,
    /// since a code needs somewhere to go.
    /// </summary>
    protected bool TwoFactorIsEnabled(GetUserDto user)
    {
        return user.Account.TwoFactorState == TwoFactorState.Enabled
            && user.Account.TwoFactorEnabled
            && _authorizationSettings.Settings.EnableTwoFactor
            && (user.Account.EmailConfirmed || user.Account.MobileConfirmed);
    }

    /// <summary>
    /// Checks only the account flag and the global setting. The stricter TwoFactorIsEnabled runs
    /// later on SendOtp, which redirects away if it fails.
    /// </summary>
    protected bool ShouldPerformTwoFactorLogin(Result<GetAuthenticationDto> loginResult)
    {
        return loginResult.Value.User.Account.TwoFactorEnabled && _authorizationSettings.Settings.EnableTwoFactor;
    }

    /// <summary>
    /// Callers test this before two-factor, so an unconfirmed email takes precedence over a
    /// two-factor login.
    /// </summary>
    protected bool ShouldConfirmEmail(Result<GetAuthenticationDto> loginResult)
    {
        return !loginResult.Value.User.Account.EmailConfirmed && _authorizationSettings.Settings.ForceEmailConfirmationOnRegister;
    }


    /// <summary>
    /// Decides whether the OTP page may be shown for this user and code. Any TwoFactorState other
    /// than Disabled rejects at once.
    /// </summary>
    protected bool VerifyOtpIsEnabled(
        GetUserDto user,
        GetOtpDto otp)
    {
        if (user.Account.TwoFactorState != TwoFactorState.Disabled)
        {
            return false;
        }

        // A two-factor code needs the global setting, the user's flag and at least one confirmed
        // contact.
        if (otp.Type == OtpType.TwoFactor)
        {
            if (!_authorizationSettings.Settings.EnableTwoFactor)
            {
                return false;
            }

            if (!user.Account.TwoFactorEnabled)
            {
                return false;
            }

            if (!user.Account.EmailConfirmed && !user.Account.MobileConfirmed)
            {
                return false;
            }
        }
        else
        {
            // A confirmation code is refused when the contact it targets is already confirmed.
            if (otp.Contact == user.Email && user.Account.EmailConfirmed)
            {
                return false;
            }

            if (otp.Contact == user.Mobile && user.Account.MobileConfirmed)
            {
                return false;
            }

            // Mobile codes also require mobile confirmation to be enabled.
            if (otp.Contact == user.Mobile && !_authorizationSettings.Settings.EnableMobileConfirmation)
            {
                return false;
            }

            // Email codes pass if either mobile confirmation or forced email confirmation is on;
            // with both off the result is false. A contact that matches neither the email nor the
            // mobile reaches true.
            if (otp.Contact == user.Email
                && !_authorizationSettings.Settings.EnableMobileConfirmation
                && !_authorizationSettings.Settings.ForceEmailConfirmationOnRegister)
            {
                return false;
            }
        }

        return true;
    }

    protected void CreateContactViewData(string contact)
    {
        ViewData[CONTACT] = contact;
    }

    protected void CreateContactsViewData(GetUserDto user)
    {
        // Unconfirmed contacts are stored as null, so the view offers only confirmed ones.
        ViewData[MOBILE] = user.Account.MobileConfirmed ? user.Mobile : null;
        ViewData[EMAIL] = user.Account.EmailConfirmed ? user.Email : null;
    }

    /// <summary>
    /// Needs session state configured for the app. GetString returns null when the key is absent,
    /// and callers check for that with IsNullOrEmptyOrWhiteSpace.
    /// </summary>
    protected void SetUserIdSession(string userId)
    {
        HttpContext.Session.SetString(TWO_FACTOR_USER_ID, userId);
    }

    protected string GetUserIdFromSession()
    {
        return HttpContext.Session.GetString(TWO_FACTOR_USER_ID);
    }

    protected void RemoveUserIdSession()
    {
        HttpContext.Session.Remove(TWO_FACTOR_USER_ID);
    }
    #endregion
}
