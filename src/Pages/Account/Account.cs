/*
 * Razor page models for the account flow: login, external login callback, registration, password
 * reset, and sending and verifying one-time passwords. AccountPageModel holds the shared
 * decisions. After a successful login or registration, each page first checks email confirmation,
 * then two-factor, and only otherwise signs the user in with a cookie. Between steps the user id
 * is kept in the session under one key. It is written before redirecting to /sendotp or /verifyotp
 * and removed after a successful verification. The OTP id travels in the token query parameter,
 * and returnUrl is escaped and carried along each redirect.
 */
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Authorization.Dtos.Account;
using SeldeLia.DevKit.Authorization.Dtos.Otps;
using SeldeLia.DevKit.Authorization.Infrastructure;
using SeldeLia.DevKit.Authorization.Services.Account;
using SeldeLia.DevKit.Authorization.Services.Operators;
using SeldeLia.DevKit.Authorization.Services.Otps;
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Web.Blazor.Server.CookieAuthentication;
using SeldeLia.DevKit.Web.Blazor.Server.Pages;
using SeldeLia.DevKit.Web.Filters;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using System.Security.Claims;

namespace SeldeLia.DevKit.Authorization.UI.Pages.Account
{
    /// <summary>
    /// Base class for the account pages. Derived pages use the protected fields directly. The
    /// operator service is private and is used only by SignInUser.
    /// </summary>
    [AllowAnonymous]
    public class AccountPageModel : BasePageModel
    {
        protected readonly ICookieAuthenticationService _cookieAuthenticationService;
        protected readonly AuthorizationSettings _authorizationSettings;
        protected readonly IAccountService _accountService;
        private readonly IOperatorService _operatorService;

        public AccountPageModel(
            ICookieAuthenticationService cookieAuthenticationService,
            AuthorizationSettings authorizationSettings,
            IAccountService accountService,
            IOperatorService operatorService)
        {
            _cookieAuthenticationService = cookieAuthenticationService;
            _authorizationSettings = authorizationSettings;
            _accountService = accountService;
            _operatorService = operatorService;
        }
        /// <summary>
        /// Stores the user id in the session so VerifyOtp can find the user, then redirects to
        /// /verifyotp with the OTP id the service returned. For example, with returnUrl "/a b" the
        /// target is /verifyotp?token={id}&amp;returnUrl=%2Fa%20b. The &amp; is used because token
        /// already opened the query string.
        /// </summary>
        protected async Task<IActionResult> HandleEmailConfirmation(GetAuthenticationDto userAuthenticationDto, string returnUrl)
        {
            SetUserIdSession(userAuthenticationDto.User.Id);

            var url = $"/verifyotp?token={userAuthenticationDto.Otp.Id}";

            return Redirect(returnUrl.IsNullOrEmptyOrWhiteSpace() ? url : $"{url}&returnUrl={Uri.EscapeDataString(returnUrl)}");
        }

        /// <summary>
        /// Starts the two-factor path. The session keeps the user id, because SendOtp reads it from
        /// there rather than from the form. The browser goes to /sendotp, and returnUrl is joined
        /// with ? because this URL has no query yet.
        /// </summary>
        protected async Task<IActionResult> HandleTwoFactor(Dtos.Users.GetUserDto user, string returnUrl)
        {
            SetUserIdSession(user.Id);

            var url = $"/sendotp";

            return LocalRedirect(returnUrl.IsNullOrEmptyOrWhiteSpace() ? url : $"{url}?returnUrl={Uri.EscapeDataString(returnUrl)}");
        }

        /// <summary>
        /// Users of type User are signed in with the "User" role. Any other type is loaded as an
        /// operator and signed in with "Operator" plus its roles and permissions. The email is
        /// passed as both name arguments. With no returnUrl the redirect goes to the app root, and
        /// LocalRedirect rejects a non-local URL with an exception.
        /// </summary>
        protected async Task<IActionResult> SignInUser(Dtos.Users.GetUserDto user, string returnUrl)
        {
            if (user.Type == Domain.Users.UserType.User)
                await _cookieAuthenticationService.SignInAsync(user.Id, user.Email, user.Email, "User", true);
            else
            {
                var operatorResult = await _operatorService.GetOperator(user.Id);

                await _cookieAuthenticationService.SignInAsync(user.Id, user.Email, user.Email, "Operator", true,
                    operatorResult.Value.Roles, operatorResult.Value.Permissions);
            }

            return LocalRedirect(returnUrl.IsNullOrEmptyOrWhiteSpace() ? Url.Content("~/") : returnUrl);
        }

        /// <summary>
        /// All four conditions must hold: the account's two-factor state is Active, the user has
        /// turned it on, the site setting allows it, and at least one contact is confirmed to
        /// receive a code. SendOtp uses this to decide whether its page may be shown.
        /// </summary>
        protected bool TwoFactorIsEnabled(Dtos.Users.GetUserDto user)
        {
            return user.Account.TwoFactorState == Domain.Users.TwoFactorState.Active
                   && user.Account.TwoFactorEnabled
                   && _authorizationSettings.Settings.EnableTwoFactor
                   && (user.Account.EmailConfirmed || user.Account.MobileConfirmed);
        }

        /// <summary>
        /// This check is looser than TwoFactorIsEnabled. After login only the user flag and the
        /// site setting are checked, not the state or confirmed contacts; SendOtp applies the full
        /// check afterwards.
        /// </summary>
        protected bool ShouldPerformTwoFactorLogin(Result<GetAuthenticationDto> loginResult)
        {
            return loginResult.Value.User.Account.TwoFactorEnabled
                   && _authorizationSettings.Settings.EnableTwoFactor;
        }

        /// <summary>
        /// Confirmation is demanded only when the site forces it on register and the account's
        /// email is still unconfirmed. Callers test this before two-factor, so such a user is sent
        /// to /verifyotp and never reaches /sendotp from these pages.
        /// </summary>
        protected bool ShouldConfirmEmail(Result<GetAuthenticationDto> loginResult)
        {
            return !loginResult.Value.User.Account.EmailConfirmed
                   && _authorizationSettings.Settings.ForceEmailConfirmationOnRegister;
        }

        /// <summary>
        /// Decides whether VerifyOtp may show its form for this user and OTP. Whatever the OTP
        /// type, the account's two-factor state must be Pending or the answer is false.
        /// </summary>
        protected bool VerifyOtpIsEnabled(Dtos.Users.GetUserDto user, GetOtpDto otp)
        {
            if (user.Account.TwoFactorState != Domain.Users.TwoFactorState.Pending)
                return false;

            // A two-factor code needs the site setting, the user's own flag and at least one
            // confirmed contact.
            if (otp.Type == Domain.Users.OtpType.TwoFactor)
            {
                if (!_authorizationSettings.Settings.EnableTwoFactor)
                    return false;

                if (!user.Account.TwoFactorEnabled)
                    return false;

                if (!user.Account.EmailConfirmed && !user.Account.MobileConfirmed)
                    return false;
            }
            else
            {
                // Any other code confirms a contact. A code sent to the user's email or mobile
                // that is already confirmed is refused.
                if (otp.Contact == user.Email && user.Account.EmailConfirmed)
                    return false;

                if (otp.Contact == user.Mobile && user.Account.MobileConfirmed)
                    return false;

                // Codes sent to the mobile number also need mobile confirmation enabled in the
                // settings.
                if (otp.Contact == user.Mobile && !_authorizationSettings.Settings.EnableMobileConfirmation)
                    return false;

                if (otp.Contact == user.Email && !_authorizationSettings.Settings.EnableMobileConfirmation &&
                    !_authorizationSettings.Settings.ForceEmailConfirmationOnRegister)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The contact the OTP was sent to is shown on the verify page.
        /// </summary>
        protected void CreateContactViewData(string contact)
        {
            ViewData[CONTACT] = contact;
        }

        /// <summary>
        /// Only confirmed contacts are exposed to the view. An unconfirmed mobile or email becomes
        /// null, so the page cannot offer it as a target.
        /// </summary>
        protected void CreateContactsViewData(Dtos.Users.GetUserDto user)
        {
            ViewData[MOBILE] = user.Account.MobileConfirmed ? user.Mobile : default;
            ViewData[EMAIL] = user.Account.EmailConfirmed ? user.Email : default;
        }

        /// <summary>
        /// This session key links the steps of one login. It is set before leaving for /sendotp or
        /// /verifyotp.
        /// </summary>
        protected void SetUserIdSession(string userId)
        {
            HttpContext.Session.SetString(TWO_FACTOR_USER_ID, userId);
        }

        /// <summary>
        /// Returns null when the key is absent, which callers treat as having no pending login.
        /// </summary>
        protected string GetUserIdFromSession()
        {
            return HttpContext.Session.GetString(TWO_FACTOR_USER_ID);
        }

        /// <summary>
        /// Called after a successful verification, so the pending-login state ends with the
        /// sign-in.
        /// </summary>
        protected void RemoveUserIdSession()
        {
            HttpContext.Session.Remove(TWO_FACTOR_USER_ID);
        }

        /// <summary>
        /// Session key shared by all the account pages.
        /// </summary>
        private const string TWO_FACTOR_USER_ID = "TwoFactorUserId";
        /// <summary>
        /// ViewData keys read by the views.
        /// </summary>
        private const string MOBILE = "Mobile";
        private const string EMAIL = "Email";
        private const string CONTACT = "Contact";
    }

    /// <summary>
    /// Landing page after an external provider sign-in. The provider's claims are on User, and only
    /// the email claim is required.
    /// </summary>
    [AllowAnonymous]
    public class ExternalLoginCallbackModel : AccountPageModel
    {
        public ExternalLoginCallbackModel(ICookieAuthenticationService cookieAuthenticationService, AuthorizationSettings authorizationSettings, IAccountService accountService, IOperatorService operatorService) : base(cookieAuthenticationService, authorizationSettings, accountService, operatorService)
        {
        }

        public async Task<IActionResult> OnGet([FromQuery] string returnUrl = "")
        {
            var emailClaim = User.Claims.FirstOrDefault(c => c.Type == ClaimTypes.Email);

            if (emailClaim is null)
            {
                // Without an email there is nothing to log in or register with, so an error is
                // shown on the page.
                ParseResultToViewData(Result.Failure("The external sign-in gave no email."));

                return Page();
            }

            var name = GetName(emailClaim.Value);
            // Finds the account by email or creates it without a password. The result then follows
            // the same confirmation, two-factor and sign-in order as the password login.
            var loginResult = await _accountService.LoginOrRegisterWithoutPassword(emailClaim.Value, name);

            if (!loginResult.IsSuccess)
            {
                ParseResultToViewData(loginResult);

                return Page();
            }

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

        /// <summary>
        /// Takes the first claim that is a given name, a name, or a Google or Facebook first name,
        /// in the order the claims appear rather than by type. If none has text, it uses the part
        /// of the email before the first @, so "name@host" gives "name".
        /// </summary>
        private string GetName(string emailClaim)
        {
            var name = User.Claims.FirstOrDefault(c => c.Type == ClaimTypes.GivenName || c.Type == ClaimTypes.Name || c.Type == "urn:google:given_name" || c.Type == "urn:facebook:first_name")?.Value ?? string.Empty;
            return name.IsNullOrEmptyOrWhiteSpace() ? emailClaim.Split('@')[0] : name;
        }
    }

    [DoNotLogRequestBody]
    [AllowAnonymous]
    public partial class LoginModel : AccountPageModel
    {
        public LoginModel(ICookieAuthenticationService cookieAuthenticationService, AuthorizationSettings authorizationSettings, IAccountService accountService, IOperatorService operatorService) : base(cookieAuthenticationService, authorizationSettings, accountService, operatorService)
        {
        }

        [BindProperty]
        public UserLoginDto Input { get; set; }

        public async Task<IActionResult> OnPostAsync([FromQuery] string returnUrl)
        {
            if (!ModelState.IsValid)
            {
                return Page();
            }

            // The service checks the credentials. On failure its messages go to ViewData and the
            // form is shown again.
            var loginResult = await _accountService.Login(Input);

            if (!loginResult.IsSuccess)
            {
                ParseResultToViewData(loginResult);

                return Page();
            }

            // Email confirmation is checked before two-factor. Only a user who passes both checks
            // gets a cookie here.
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

    [DoNotLogRequestBody]
    [AllowAnonymous]
    public class RegisterModel : AccountPageModel
    {
        public RegisterModel(ICookieAuthenticationService cookieAuthenticationService, AuthorizationSettings authorizationSettings, IAccountService accountService, IOperatorService operatorService) : base(cookieAuthenticationService, authorizationSettings, accountService, operatorService)
        {
        }

        [BindProperty] public RegisterUserDto Input { get; set; }

        public async Task<IActionResult> OnGetAsync()
        {
            // With registration disabled, the GET request redirects to /non-existent-page instead
            // of showing the form.
            if (!_authorizationSettings.Settings.EnableRegister)
                return LocalRedirect("/non-existent-page");

            return Page();
        }

        public async Task<IActionResult> OnPostAsync([FromQuery] string returnUrl)
        {
            if (!ModelState.IsValid)
            {
                return Page();
            }

            // On success the service returns the same authentication shape as login, including the
            // user and any OTP created for confirmation.
            var registerResult = await _accountService.RegisterUser(Input);

            if (!registerResult.IsSuccess)
            {
                ParseResultToViewData(registerResult);

                return Page();
            }

            // Registration has no two-factor step. The new user is either sent to confirm the
            // email or signed in straight away.
            if (ShouldConfirmEmail(registerResult))
            {
                return await HandleEmailConfirmation(registerResult.Value, returnUrl);
            }

            return await SignInUser(registerResult.Value.User, returnUrl);
        }
    }

    [AllowAnonymous]
    public class ResetPassword : AccountPageModel
    {
        public ResetPassword(ICookieAuthenticationService cookieAuthenticationService, AuthorizationSettings authorizationSettings, IAccountService accountService, IOperatorService operatorService) : base(cookieAuthenticationService, authorizationSettings, accountService, operatorService)
        {
        }

        [BindProperty] public ResetUserPasswordDto Input { get; set; }

        public async Task<IActionResult> OnGetAsync()
        {
            return Page();
        }

        public async Task<IActionResult> OnPostAsync()
        {
            if (!ModelState.IsValid)
            {
                return Page();
            }

            // The result is written to ViewData whether it succeeded or failed, and the same page
            // is shown; no redirect follows.
            var result = await _accountService.ResetUserPassword(Input);

            ParseResultToViewData(result);

            return Page();
        }
    }

    /// <summary>
    /// Two-factor step between login and VerifyOtp. It sends a code for the user whose id is in the
    /// session and forwards to VerifyOtp with the new OTP's id.
    /// </summary>
    [AllowAnonymous]
    public class SendOtp : AccountPageModel
    {
        private readonly Services.Users.IUserService _userService;
        private readonly IOtpService _otpService;

        public SendOtp(ICookieAuthenticationService cookieAuthenticationService, AuthorizationSettings authorizationSettings, IAccountService accountService, Services.Users.IUserService userService, IOtpService otpService, IOperatorService operatorService) : base(cookieAuthenticationService, authorizationSettings, accountService, operatorService)
        {
            _userService = userService;
            _otpService = otpService;
        }

        [BindProperty] public SendOtpDto Input { get; set; }

        public async Task<IActionResult> OnGetAsync()
        {
            // The user id comes only from the session value set by HandleTwoFactor. Without it the
            // page is not shown.
            var userId = GetUserIdFromSession();

            if (userId.IsNullOrEmptyOrWhiteSpace())
                return LocalRedirect("/non-existent-page");

            var userResult = await _userService.GetUserById(userId);

            if (!userResult.IsSuccess)
            {
                ParseResultToViewData(userResult);

                return Page();
            }

            // This is the full check, including Active state and a confirmed contact. A user who
            // fails it is sent away even if login chose the two-factor path.
            if (!TwoFactorIsEnabled(userResult.Value))
                return LocalRedirect("/non-existent-page");

            CreateContactsViewData(userResult.Value);

            // The form starts out bound to the session user. On post, UserId is replaced from the
            // session again.
            Input = new SendOtpDto()
            {
                UserId = userId
            };

            return Page();
        }

        public async Task<IActionResult> OnPostAsync([FromQuery] string returnUrl)
        {
            // The posted UserId is overwritten with the session value, so the form cannot choose
            // another user.
            Input.UserId = GetUserIdFromSession();

            if (Input.UserId.IsNullOrEmptyOrWhiteSpace())
                return LocalRedirect("/non-existent-page");
            
            var userResult = await _userService.GetUserById(Input.UserId);

            if (!userResult.IsSuccess)
            {
                ParseResultToViewData(userResult);

                return Page();
            }

            // The same full two-factor check as the page itself.
            if (!TwoFactorIsEnabled(userResult.Value))
                return LocalRedirect("/non-existent-page");

            // The contacts are filled before the ModelState check, so a form shown again with
            // errors still lists them.
            CreateContactsViewData(userResult.Value);

            if (!ModelState.IsValid)
            {
                ParseModelStateErrorsToViewData(ModelState);

                return Page();
            }

            var result = await _otpService.SendTwoFactorOtp(Input);

            if (!result.IsSuccess)
            {
                ParseResultToViewData(result);

                return Page();
            }

            // The created OTP's id becomes the token that VerifyOtp reads. The session user id is
            // left in place for that page.
            var url = $"/verifyotp?token={result.Value.EntityId}";

            return Redirect(returnUrl.IsNullOrEmptyOrWhiteSpace() ? url : $"{url}&returnUrl={Uri.EscapeDataString(returnUrl)}");
        }
    }

    /// <summary>
    /// Final step for both email confirmation and two-factor login. It checks the posted code
    /// against the OTP named by token, clears the pending user id and signs the user in.
    /// </summary>
    [DoNotLogRequestBody]
    [AllowAnonymous]
    public class VerifyOtp : AccountPageModel
    {
        private readonly Services.Users.IUserService _userService;
        private readonly IOtpService _otpService;
        private readonly ICurrentUser _currentUser;

        public VerifyOtp(ICookieAuthenticationService cookieAuthenticationService,
            AuthorizationSettings authorizationSettings, IAccountService accountService,
            Services.Users.IUserService userService, IOtpService otpService, ICurrentUser currentUser, IOperatorService operatorService) : base(
            cookieAuthenticationService, authorizationSettings, accountService, operatorService)
        {
            _userService = userService;
            _otpService = otpService;
            _currentUser = currentUser;
        }

        [BindProperty] public VerifyOtpDto Input { get; set; }

        public async Task<IActionResult> OnGetAsync([FromQuery] string token)
        {
            var otpId = token;

            // Both a user and a token are needed. The user id may also come from a signed-in user
            // (see GetUserId).
            if (GetUserId().IsNullOrEmptyOrWhiteSpace() || otpId.IsNullOrEmptyOrWhiteSpace())
                return LocalRedirect("/non-existent-page");

            var getUserResult = await _userService.GetUserById(GetUserId());

            if (!getUserResult.IsSuccess)
            {
                ParseResultToViewData(getUserResult);

                return Page();
            }

            var getOtpResult = await _otpService.GetOtpById(otpId);

            if (!getOtpResult.IsSuccess)
            {
                ParseResultToViewData(getOtpResult);

                return Page();
            }

            // An OTP that does not fit the user's current state or the site settings redirects to
            // /non-existent-page.
            if (!VerifyOtpIsEnabled(getUserResult.Value, getOtpResult.Value))
                return LocalRedirect("/non-existent-page");

            CreateContactViewData(getOtpResult.Value.Contact);

            return Page();
        }

        public async Task<IActionResult> OnPostAsync([FromQuery] string token, [FromQuery] string returnUrl, string contact)
        {
            var otpId = token;

            // The contact comes from the posted form and is used only to fill the view again.
            CreateContactViewData(contact);

            if (!ModelState.IsValid)
            {
                ParseModelStateErrorsToViewData(ModelState);

                return Page();
            }

            // The service checks the code against this OTP id and, on success, returns the user to
            // sign in.
            var result = await _otpService.VerifyOtp(otpId, Input);

            if (!result.IsSuccess)
            {
                ParseResultToViewData(result);

                return Page();
            }
            
            // The session user id is cleared before signing in, so this pending login cannot be
            // reused.
            RemoveUserIdSession();

            return await SignInUser(result.Value.User, returnUrl);
        }

        /// <summary>
        /// Prefers the pending-login id in the session, then falls back to the current user's id.
        /// Either source may give null or blank, which OnGetAsync rejects.
        /// </summary>
        private string GetUserId()
        {
            var userId = GetUserIdFromSession();

            if (userId.IsNullOrEmptyOrWhiteSpace())
                userId = _currentUser.GetUserId();

            return userId;
        }
    }
}
