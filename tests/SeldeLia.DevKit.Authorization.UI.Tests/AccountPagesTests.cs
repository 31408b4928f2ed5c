/*
 * Tests the account flows end to end. Each test posts forms through browsers from AppFactory,
 * reads the redirect Location headers, and checks page text or the next address. Codes and new
 * passwords are read back from the messages the app sent, through LastCodeTo and LastMessageTo.
 * Some setup steps, such as confirming an email, switching two-factor on or expiring a code, call
 * the services or the database directly in a fresh DI scope. Tests that need other settings build
 * and dispose their own AppFactory. The rest share one, so each uses its own email addresses.
 */
using System.Net;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SeldeLia.DevKit.Authorization.Dtos.Otps;
using SeldeLia.DevKit.Authorization.Infrastructure;
using SeldeLia.DevKit.Authorization.Services.Account;
using SeldeLia.DevKit.Authorization.Services.Otps;

namespace SeldeLia.DevKit.Authorization.UI.Tests;

/// <summary>
/// Register, password reset and two-step sign-in, through the real start.
/// </summary>
public class AccountPagesTests : IClassFixture<AppFactory>
{
    private readonly AppFactory _app;

    public AccountPagesTests(AppFactory app) => _app = app;

    [Fact]
    public async Task Register_SignsTheNewUserIn_AndRefusesATakenEmail()
    {
        // The same browser then opens the profile, so the sign-in that registering gave it is what
        // lets it read the profile.
        var browser = _app.Browser();
        var fields = new[] { ("Input.Name", "Nina"), ("Input.Email", "nina@example.com"), ("Input.Password", "secret1") };

        var response = await browser.Post("/register?returnUrl=/user/profile", fields);
        Assert.Equal("/user/profile", response.Headers.Location!.OriginalString);
        Assert.Contains("nina@example.com", await (await browser.Get("/user/profile")).Content.ReadAsStringAsync());

        // A fresh browser posts the same fields. Instead of a redirect, the form comes back with
        // status 200 and an error.
        var again = await _app.Browser().Post("/register", fields);
        Assert.Equal(HttpStatusCode.OK, again.StatusCode);
        Assert.Contains("This email is already registered.", await again.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Register_WhenSwitchedOff_RedirectsAway()
    {
        // Settings override configuration keys, here the EnableRegister switch.
        await using var app = new AppFactory { Settings = [("AuthorizationSettings:Settings:EnableRegister", "false")] };

        Assert.Equal("/non-existent-page", await app.Browser().Open("/register"));
    }

    [Fact]
    public async Task ResetPassword_SendsANewPassword_ThatReplacesTheOld()
    {
        await _app.Register("reset@example.com", "old-secret");

        var response = await _app.Browser().Post("/resetpassword", ("Input.Email", "reset@example.com"));
        Assert.Contains("A new password was sent to reset@example.com.", await response.Content.ReadAsStringAsync());

        // The new password is the text after that phrase in the latest message, trimmed of
        // surrounding whitespace.
        var newPassword = _app.LastMessageTo("reset@example.com").Split("Your new password is ")[1].Trim();
        // The old password must now fail, and the new one must sign in, which shows as a redirect.
        Assert.Contains("Invalid email or password.", await (await _app.Browser().SignIn("reset@example.com", "old-secret")).Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.Redirect, (await _app.Browser().SignIn("reset@example.com", newPassword)).StatusCode);

        var unknown = await _app.Browser().Post("/resetpassword", ("Input.Email", "nobody@example.com"));
        Assert.Contains("No account has this email.", await unknown.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task TwoStepSignIn_SendsACodeToTheChosenContact_AndSignsInWithIt()
    {
        await TwoStepUser("twostep@example.com");

        var browser = _app.Browser();
        // With two-factor on, a correct password does not sign in. It redirects to the
        // code-sending page and keeps the return address.
        Assert.Equal("/sendotp?returnUrl=%2F", (await browser.SignIn("twostep@example.com", "secret1")).Headers.Location!.OriginalString);
        Assert.Contains("twostep@example.com", await (await browser.Get("/sendotp?returnUrl=%2F")).Content.ReadAsStringAsync());

        var sent = await browser.Post("/sendotp?returnUrl=%2F", ("Input.Contact", "twostep@example.com"));
        var verifyUrl = sent.Headers.Location!.OriginalString;
        Assert.StartsWith("/verifyotp?token=", verifyUrl);
        Assert.EndsWith("&returnUrl=%2F", verifyUrl);
        // Between sending and verifying the code, the browser is still not signed in, so the
        // profile page sends it to login.
        Assert.StartsWith("http://localhost/login", await browser.Open("/user/profile"));

        var verified = await browser.Post(verifyUrl, ("Input.Code", _app.LastCodeTo("twostep@example.com")), ("contact", "twostep@example.com"));
        Assert.Equal("/", verified.Headers.Location!.OriginalString);
        Assert.Equal("OK", await browser.Open("/user/profile"));
    }

    [Fact]
    public async Task TwoStepSignIn_StartsAfresh_AfterACodeLeftUnused()
    {
        // One browser sends a code and abandons it. A second sign-in must still get a fresh code
        // page and a working code.
        await TwoStepUser("unused@example.com");
        var left = _app.Browser();
        await left.SignIn("unused@example.com", "secret1");
        Assert.StartsWith("/verifyotp?token=", (await left.Post("/sendotp", ("Input.Contact", "unused@example.com"))).Headers.Location!.OriginalString);

        var browser = _app.Browser();
        Assert.Equal("/sendotp?returnUrl=%2F", (await browser.SignIn("unused@example.com", "secret1")).Headers.Location!.OriginalString);
        var sent = await browser.Post("/sendotp", ("Input.Contact", "unused@example.com"));

        // LastCodeTo gives the newest code, the one from this second send.
        await browser.Post(sent.Headers.Location!.OriginalString, ("Input.Code", _app.LastCodeTo("unused@example.com")), ("contact", "unused@example.com"));
        Assert.Equal("OK", await browser.Open("/user/profile"));
    }

    [Fact]
    public async Task SendOtp_RedirectsAway_WithoutAConfirmedContact()
    {
        // Two-factor is switched on without confirming the email, so the user has no confirmed
        // contact to send a code to.
        var userId = await _app.Register("unconfirmed@example.com");
        using (var scope = _app.Services.CreateScope())
            await _app.Service<IAccountService>(scope).SetUserTwoFactor(userId, true);

        var browser = _app.Browser();
        await browser.SignIn("unconfirmed@example.com", "secret1");

        Assert.Equal("/non-existent-page", await browser.Open("/sendotp"));

        // A browser with no sign-in in progress that posts to the code page is sent away the same
        // way.
        var withoutSession = await _app.Browser().PostFrom("/register", "/sendotp", ("Input.Contact", "unconfirmed@example.com"));
        Assert.Equal("/non-existent-page", withoutSession.Headers.Location!.OriginalString);
    }

    [Fact]
    public async Task ForcedEmailConfirmation_LeadsToTheCodePage_WhereOnlyTheRightCodeSignsIn()
    {
        // A separate app with forced email confirmation, so its users do not touch the shared one.
        await using var app = new AppFactory { Settings = [("AuthorizationSettings:Settings:ForceEmailConfirmationOnRegister", "true")] };
        var browser = app.Browser();

        var registered = await browser.Post("/register?returnUrl=/", ("Input.Name", "Carl"), ("Input.Email", "carl@example.com"), ("Input.Password", "secret1"));
        var verifyUrl = registered.Headers.Location!.OriginalString;
        Assert.StartsWith("/verifyotp?token=", verifyUrl);
        Assert.Contains("The code was sent to carl@example.com.", await (await browser.Get(verifyUrl)).Content.ReadAsStringAsync());

        // A wrong code leaves the visitor on the page with an error message instead of
        // redirecting.
        var wrong = await browser.Post(verifyUrl, ("Input.Code", "000000x"), ("contact", "carl@example.com"));
        Assert.Contains("The code is wrong.", await wrong.Content.ReadAsStringAsync());

        var right = await browser.Post(verifyUrl, ("Input.Code", app.LastCodeTo("carl@example.com")), ("contact", "carl@example.com"));
        Assert.Equal("/", right.Headers.Location!.OriginalString);
        Assert.Contains("Confirmed", await (await browser.Get("/user/profile")).Content.ReadAsStringAsync());

        // Registering outside the pages leaves the email unconfirmed, so under this setting a
        // later sign-in also goes to the code page.
        await app.Register("late@example.com");
        var signIn = await app.Browser().SignIn("late@example.com", "secret1");
        Assert.StartsWith("/verifyotp?token=", signIn.Headers.Location!.OriginalString);
    }

    [Fact]
    public async Task VerifyOtp_RefusesAWrongAUsedAndAnExpiredCode()
    {
        var userId = await _app.Register("rules@example.com");
        using var scope = _app.Services.CreateScope();
        var otpService = _app.Service<OtpService>(scope);

        // EntityId of the send result is the code's id, which VerifyOtp takes.
        var used = (await otpService.SendConfirmationOtp(SendOtpDto.Create(userId, "rules@example.com"))).Value.EntityId;
        var code = _app.LastCodeTo("rules@example.com");
        // The order matters: a wrong try, then the right code, then the same code again, which
        // must be refused as already used.
        Assert.Equal("The code is wrong.", (await otpService.VerifyOtp(used, new VerifyOtpDto { Code = "999999x" })).Message);
        Assert.True((await otpService.VerifyOtp(used, new VerifyOtpDto { Code = code })).IsSuccess);
        Assert.Equal("The code has already been used.", (await otpService.VerifyOtp(used, new VerifyOtpDto { Code = code })).Message);

        var twoFactor = (await otpService.SendTwoFactorOtp(SendOtpDto.Create(userId, "rules@example.com"))).Value.EntityId;
        code = _app.LastCodeTo("rules@example.com");
        // Moving the expiry one second into the past in the database makes the next check see an
        // expired code.
        await _app.Service<AuthorizationDbContext>(scope).Otps.Where(o => o.Id == twoFactor)
            .ExecuteUpdateAsync(s => s.SetProperty(o => o.ExpirationTime, DateTime.Now.AddSeconds(-1)));
        Assert.Equal("The code has expired.", (await otpService.VerifyOtp(twoFactor, new VerifyOtpDto { Code = code })).Message);

        // Sending a two-factor code to an address that is not the user's is refused.
        Assert.False((await otpService.SendTwoFactorOtp(SendOtpDto.Create(userId, "someone@else.com"))).IsSuccess);
    }

    /// <summary>
    /// Builds a user who signs in in two steps: registered first, then the email confirmed through
    /// a real code, then two-factor switched on.
    /// </summary>
    private async Task TwoStepUser(string email)
    {
        var userId = await _app.Register(email);
        await ConfirmEmail(userId, email);
        using var scope = _app.Services.CreateScope();
        await _app.Service<IAccountService>(scope).SetUserTwoFactor(userId, true);
    }

    /// <summary>
    /// Confirms the email by sending a confirmation code and verifying the one just mailed, the
    /// same path a user takes.
    /// </summary>
    private async Task ConfirmEmail(string userId, string email)
    {
        using var scope = _app.Services.CreateScope();
        var otpService = _app.Service<OtpService>(scope);
        var otpId = (await otpService.SendConfirmationOtp(SendOtpDto.Create(userId, email))).Value.EntityId;
        await otpService.VerifyOtp(otpId, new VerifyOtpDto { Code = _app.LastCodeTo(email) });
    }
}
