/*
 * Tests password sign-in over HTTP with AppFactory's Browser, which keeps its own cookies. The
 * tests cover redirects around login and logout, refusal for a wrong password or a banned account,
 * and permission-based page access. One AppFactory is shared by the class fixture. The
 * switched-off-login test builds its own factory so its setting never reaches the shared host.
 */
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using SeldeLia.DevKit.Authorization.Services.Account;

namespace SeldeLia.DevKit.Authorization.UI.Tests;

public class SignInTests : IClassFixture<AppFactory>
{
    private readonly AppFactory _app;

    public SignInTests(AppFactory app) => _app = app;

    [Fact]
    public async Task SignIn_WithPassword_OpensTheProfile_AndSignOutEndsIt()
    {
        var browser = _app.Browser();

        // Opening /login with no returnUrl redirects to the same page with returnUrl=/.
        Assert.Equal("/login?returnUrl=/", await browser.Open("/login"));

        var response = await browser.SignIn(AppFactory.OperatorEmail, AppFactory.OperatorPassword);
        Assert.Equal("/", response.Headers.Location!.OriginalString);
        // For a signed-in user, the root redirects to the profile.
        Assert.Equal("/user/profile", await browser.Open("/"));
        Assert.Contains(AppFactory.OperatorEmail, await (await browser.Get("/user/profile")).Content.ReadAsStringAsync());
        // A signed-in user who opens the login page is sent straight to the returnUrl.
        Assert.Equal("/", await browser.Open("/login?returnUrl=/"));

        Assert.Equal("/login", await browser.Open("/logout"));
        // After logout, the protected page redirects to login with the cookie handler's ReturnUrl
        // parameter, capitalised.
        Assert.StartsWith("http://localhost/login?ReturnUrl=%2Fuser%2Fprofile", await browser.Open("/user/profile"));
    }

    [Fact]
    public async Task SignIn_IsRefused_ForAWrongPassword_AndForABannedUser()
    {
        var browser = _app.Browser();
        var userId = await _app.Register("banned@example.com");

        var wrong = await browser.SignIn(AppFactory.OperatorEmail, "wrong-password");
        // A wrong password shows the form again with status 200 instead of redirecting.
        Assert.Equal(HttpStatusCode.OK, wrong.StatusCode);
        Assert.Contains("Invalid email or password.", await wrong.Content.ReadAsStringAsync());

        // A scope is created to resolve the account service outside a request.
        using (var scope = _app.Services.CreateScope())
            await _app.Service<IAccountService>(scope).SetUserIsBanned(userId, true);

        var banned = await browser.SignIn("banned@example.com", "secret1");
        Assert.Contains("This account is banned.", await banned.Content.ReadAsStringAsync());
        Assert.StartsWith("http://localhost/login", await browser.Open("/user/profile"));
    }

    [Fact]
    public async Task OperatorPermissions_ReachTheCookie_AndOpenOnlyTheirPages()
    {
        var operatorBrowser = _app.Browser();
        await operatorBrowser.SignIn(AppFactory.OperatorEmail, AppFactory.OperatorPassword);
        // The seeded operator has the Users permission, so /users opens.
        Assert.Equal("OK", await operatorBrowser.Open("/users"));

        await _app.Register("plain@example.com");
        var userBrowser = _app.Browser();
        await userBrowser.SignIn("plain@example.com", "secret1");
        Assert.Equal("OK", await userBrowser.Open("/user/profile"));
        Assert.StartsWith("http://localhost/Account/AccessDenied", await userBrowser.Open("/users"));
    }

    [Fact]
    public async Task Login_WhenSwitchedOff_RedirectsAway()
    {
        // The same key path form is used here to switch the login page off.
        await using var app = new AppFactory { Settings = [("AuthorizationSettings:Settings:EnableLogin", "false")] };

        Assert.Equal("/non-existent-page", await app.Browser().Open("/login?returnUrl=/"));
    }
}
