/*
 * Checks that each external sign-in provider is registered and offered on the login page only when
 * the settings enable it, and that a full Google or Facebook round trip creates a local account
 * and signs it in. Settings are passed to AppFactory as key/value pairs. In the round trip, the
 * providers' authorize page and their server-to-server calls are answered by the in-process
 * sign-in server that SignInStore starts. Redirects are followed by hand so each hop can be
 * checked: challenge, authorize, provider callback, then the app's callback. The extern alias
 * reaches the sign-in server's assembly under its own root namespace.
 */
extern alias signin;

using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Facebook;
using Microsoft.AspNetCore.Authentication.Google;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using SignInStore = signin::SignInServer.SignInStore;

namespace SeldeLia.DevKit.Authorization.UI.Tests;

/// <summary>
/// External sign-in through the real handlers, with the providers' server answered by the
/// sign-in server stand-in.
/// </summary>
public class ExternalSignInTests
{
    private static readonly (string, string)[] AllEnabled =
    [
        ("AuthorizationSettings:ExternalLogins:Google:Enabled", "true"),
        ("AuthorizationSettings:ExternalLogins:Google:ClientId", "google-id"),
        ("AuthorizationSettings:ExternalLogins:Google:ClientSecret", "google-secret"),
        ("AuthorizationSettings:ExternalLogins:Microsoft:Enabled", "true"),
        ("AuthorizationSettings:ExternalLogins:Microsoft:ClientId", "microsoft-id"),
        ("AuthorizationSettings:ExternalLogins:Microsoft:ClientSecret", "microsoft-secret"),
        ("AuthorizationSettings:ExternalLogins:Facebook:Enabled", "true"),
        ("AuthorizationSettings:ExternalLogins:Facebook:AppId", "facebook-id"),
        ("AuthorizationSettings:ExternalLogins:Facebook:AppSecret", "facebook-secret"),
        ("AuthorizationSettings:ExternalLogins:Twitter:Enabled", "true"),
        ("AuthorizationSettings:ExternalLogins:Twitter:ConsumerKey", "twitter-id"),
        ("AuthorizationSettings:ExternalLogins:Twitter:ConsumerSecret", "twitter-secret"),
        ("SignInServer:Google", "http://signin"),
        ("SignInServer:Facebook", "http://signin")
    ];

    [Fact]
    public async Task EachProvider_IsRegisteredAndOffered_OnlyWhenEnabled()
    {
        // Two hosts are built, one with every provider on and one with default settings. await
        // using disposes both when the test ends.
        await using var enabled = new AppFactory { Settings = AllEnabled };
        await using var disabled = new AppFactory();

        // Keeps only schemes that have a display name and sorts their names, so the assertion does
        // not depend on registration order.
        async Task<string[]> Schemes(AppFactory app) =>
            (await app.Services.GetRequiredService<IAuthenticationSchemeProvider>().GetAllSchemesAsync())
            .Where(s => s.DisplayName != null).Select(s => s.Name).Order().ToArray();

        Assert.Equal(["Facebook", "Google", "Microsoft", "Twitter"], await Schemes(enabled));
        Assert.Empty(await Schemes(disabled));

        var login = await (await enabled.Browser().Get("/login?returnUrl=/")).Content.ReadAsStringAsync();
        // The return URL is URL-encoded in the provider link, so "/" appears as %2F.
        Assert.Contains("href=\"/externallogin/Google?returnUrl=%2F\"", login);
        Assert.DoesNotContain("/externallogin/", await (await disabled.Browser().Get("/login?returnUrl=/")).Content.ReadAsStringAsync());
        // On the disabled app, opening the callback without any external sign-in shows an error
        // message on the page.
        Assert.Contains("The external sign-in gave no email.", await (await disabled.Browser().Get("/externallogincallback")).Content.ReadAsStringAsync());
    }

    [Theory]
    [InlineData("Google")]
    [InlineData("Facebook")]
    public async Task ExternalSignIn_CreatesTheAccount_AndSignsItIn(string provider)
    {
        await using var signInServer = new WebApplicationFactory<SignInStore>();
        // Auto-redirect is off so the authorize response's Location header, which holds the
        // callback URL, can be read.
        var signInClient = signInServer.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        // This client's handler is the test server's own, so a backchannel request from the app is
        // served in memory by the sign-in server.
        var backchannel = new HttpClient(signInServer.Server.CreateHandler());
        // Both PostConfigure calls are keyed by the provider name. Only the scheme under test gets
        // the backchannel; the other registration names a scheme that its options type is never
        // resolved for.
        await using var app = new AppFactory { Settings = AllEnabled }.WithWebHostBuilder(builder => builder.ConfigureTestServices(services => services
            .PostConfigure<GoogleOptions>(provider, options => options.Backchannel = backchannel)
            .PostConfigure<FacebookOptions>(provider, options => options.Backchannel = backchannel)));
        var browser = new Browser(app.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false }));

        // The challenge answers with a redirect to the provider's authorize address, which carries
        // the redirect_uri and state that the next step must send back.
        var challenge = (await browser.Get("/externallogin/" + provider + "?returnUrl=%2Fuser%2Fprofile")).Headers.Location!;
        Assert.Equal("signin", challenge.Host);
        var query = QueryHelpers.ParseQuery(challenge.Query);

        // Plays the user consenting at the provider. It echoes redirect_uri and state, and
        // supplies the email and name the provider will report.
        var authorized = await signInClient.PostAsync("/authorize", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["redirect_uri"] = query["redirect_uri"]!, ["state"] = query["state"]!, ["email"] = "outside@example.com", ["name"] = "Olga Outside"
        }));
        var callback = authorized.Headers.Location!;

        // The handler checks state and exchanges the code over the backchannel. It then redirects
        // to the app's own callback, carrying the original returnUrl.
        var signedInExternally = await browser.Get(callback.PathAndQuery);
        Assert.Equal("/externallogincallback?returnUrl=%2Fuser%2Fprofile", signedInExternally.Headers.Location!.OriginalString);
        // The app's callback creates the account from the reported email and signs it in, then
        // sends the browser to the returnUrl.
        Assert.Equal("/user/profile", await browser.Open("/externallogincallback?returnUrl=%2Fuser%2Fprofile"));

        var profile = await (await browser.Get("/user/profile")).Content.ReadAsStringAsync();
        Assert.Contains("outside@example.com", profile);
        Assert.Contains("Olga", profile);
    }
}
