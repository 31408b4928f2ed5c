/*
 * Tests the signed-in user's profile page rendered with bUnit. Each change goes through a dialog
 * in the modal host and often a second confirm step. After each action the test checks both the
 * rendered markup and the stored user, which it reads back through the current user's id. The
 * email confirmation test also drives a separate HTTP browser, because the code is posted to the
 * verify page over HTTP. One test changes shared settings and puts them back in a finally block.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using SeldeLia.DevKit.Authorization.Dtos.Account;
using SeldeLia.DevKit.Authorization.Infrastructure;
using SeldeLia.DevKit.Authorization.Services.Account;
using SeldeLia.DevKit.Authorization.Services.Users;
using SeldeLia.DevKit.Authorization.UI.Pages.Users;

namespace SeldeLia.DevKit.Authorization.UI.Tests;

/// <summary>
/// The profile of the signed-in user, with its dialogs in the modal host.
/// </summary>
public class ProfileTests(AppFactory app) : ComponentTests(app)
{
    /// <summary>
    /// Registers a user named "Before" and signs the component context in as them. It waits for the
    /// email to appear, because the profile loads asynchronously after the first render.
    /// </summary>
    private async Task<IRenderedComponent<Profile>> OpenProfile(string email)
    {
        SignInAs(await App.Register(email, name: "Before"));

        var profile = Render<Profile>();
        profile.WaitForAssertion(() => Assert.Contains(email, profile.Markup));

        return profile;
    }

    /// <summary>
    /// Finds the card whose h5 title matches and clicks its change button. Single throws if no
    /// card, or more than one, has that title.
    /// </summary>
    private void OpenChangeDialog(IRenderedComponent<Profile> profile, string cardTitle) =>
        profile.FindAll(".card-body").Single(c => c.QuerySelector("h5")?.TextContent == cardTitle).QuerySelector("a.btn-outline-warning")!.Click();

    /// <summary>
    /// Reads the user from the service rather than the page, so assertions see what was stored.
    /// </summary>
    private async Task<Dtos.Users.GetUserDto> StoredUser() =>
        (await Service<IUserService>().GetUserById(Service<Application.Srvices.ICurrentUser>().GetUserId())).Value;

    [Fact]
    public async Task ChangeName_ShowsTheNewName()
    {
        var profile = await OpenProfile("name@example.com");

        OpenChangeDialog(profile, "Name");
        Modals.Find("input").Change("After");
        Modals.Find("form").Submit();

        profile.WaitForAssertion(() => Assert.Contains("After", profile.Markup));
        Assert.Empty(Modals.FindAll("form"));
    }

    [Fact]
    public async Task ChangeEmail_AfterConfirmation_ShowsItUnconfirmed_AndRefusesAnotherUsersEmail()
    {
        await App.Register("taken@example.com");
        var profile = await OpenProfile("email@example.com");

        OpenChangeDialog(profile, "Email");
        Modals.Find("input").Change("taken@example.com");
        Modals.Find("form").Submit();
        // The email change needs a second confirmation before it is sent.
        ClickInDialog("Confirm");
        Toasts.WaitForAssertion(() => Assert.Contains("This email is already used by another account.", Toasts.Markup));
        // The refused change leaves the stored email as it was.
        Assert.Equal("email@example.com", (await StoredUser()).Email);

        // The dialog stays open after the refusal, so the same form is filled again.
        Modals.Find("input").Change("changed@example.com");
        Modals.Find("form").Submit();
        ClickInDialog("Confirm");
        profile.WaitForAssertion(() => Assert.Contains("changed@example.com", profile.Markup));
        // A changed email is stored as unconfirmed, so the page offers "Confirm email" again.
        Assert.Contains("Confirm email", profile.Markup);
        Assert.False((await StoredUser()).Account.EmailConfirmed);
    }

    [Fact]
    public async Task ChangeMobile_AfterConfirmation_ShowsTheNewMobile()
    {
        var profile = await OpenProfile("mobile@example.com");

        OpenChangeDialog(profile, "Mobile");
        Modals.Find("input").Change("+15550001");
        Modals.Find("form").Submit();
        ClickInDialog("Confirm");

        profile.WaitForAssertion(() => Assert.Contains("+15550001", profile.Markup));
        Assert.Contains("Confirm mobile", profile.Markup);
    }

    [Fact]
    public async Task ConfirmEmail_SendsACode_AndTheCodePageConfirmsIt()
    {
        var profile = await OpenProfile("confirm@example.com");
        // The code page is posted over HTTP, so this session signs in as the same user.
        var browser = App.Browser();
        await browser.SignIn("confirm@example.com", "secret1");

        profile.FindAll("a").Single(a => a.TextContent.Trim() == "Confirm email").Click();
        Assert.Contains("A confirmation code will be sent to confirm@example.com. Continue?", Modals.Markup);
        ClickInDialog("Confirm");

        var navigation = Services.GetRequiredService<NavigationManager>();
        profile.WaitForAssertion(() => Assert.Contains("/verifyotp?token=", navigation.Uri));
        // Turns the absolute URI into a root-relative path, such as
        // /verifyotp?token=…&returnUrl=/user/profile, which the HTTP browser can post to.
        var verifyUrl = navigation.ToBaseRelativePath(navigation.Uri).Insert(0, "/");
        Assert.EndsWith("&returnUrl=/user/profile", verifyUrl);

        // Posts the last code sent to that email, with the contact it was sent to.
        var verified = await browser.Post(verifyUrl, ("Input.Code", App.LastCodeTo("confirm@example.com")), ("contact", "confirm@example.com"));
        Assert.Equal("/user/profile", verified.Headers.Location!.OriginalString);
        Assert.True((await StoredUser()).Account.EmailConfirmed);
    }

    [Fact]
    public async Task ConfirmEmail_IsOffered_WhileEmailConfirmationIsForced()
    {
        // The settings object is the app's own instance, so changes outlive this test. The earlier
        // values are restored in finally even if the assertion fails.
        var settings = Service<AuthorizationSettings>().Settings;
        var started = (settings.EnableMobileConfirmation, settings.ForceEmailConfirmationOnRegister);
        (settings.EnableMobileConfirmation, settings.ForceEmailConfirmationOnRegister) = (false, true);

        try
        {
            var profile = await OpenProfile("forced@example.com");

            Assert.Contains("Confirm email", profile.Markup);
        }
        finally
        {
            (settings.EnableMobileConfirmation, settings.ForceEmailConfirmationOnRegister) = started;
        }
    }

    [Fact]
    public async Task TwoStep_TurnsOnAndOff_AfterTheDialog()
    {
        var profile = await OpenProfile("switch@example.com");

        profile.FindAll("a").Single(a => a.TextContent.Trim() == "Turn on").Click();
        Assert.Contains("Do you want to turn two-step sign-in on?", Modals.Markup);
        // Cancelling closes the dialog without changing the stored flag.
        ClickInDialog("Cancel");
        Assert.False((await StoredUser()).Account.TwoFactorEnabled);

        profile.FindAll("a").Single(a => a.TextContent.Trim() == "Turn on").Click();
        ClickInDialog("Confirm");
        // The link label flips to "Turn off" once the change is stored.
        profile.WaitForAssertion(() => Assert.Contains("Turn off", profile.Markup));
        Assert.True((await StoredUser()).Account.TwoFactorEnabled);

        profile.FindAll("a").Single(a => a.TextContent.Trim() == "Turn off").Click();
        Assert.Contains("Do you want to turn two-step sign-in off?", Modals.Markup);
        ClickInDialog("Confirm");
        profile.WaitForAssertion(() => Assert.Contains("Turn on", profile.Markup));
        Assert.False((await StoredUser()).Account.TwoFactorEnabled);
    }

    [Fact]
    public async Task ChangePassword_NeedsTheOldPassword_AndTheNextSignInNeedsTheNewOne()
    {
        var profile = await OpenProfile("password@example.com");

        // The first password input is the old password and the second the new one. The password
        // form is the last form on the page.
        profile.FindAll("input[type=password]")[0].Change("wrong-old");
        profile.FindAll("input[type=password]")[1].Change("new-secret");
        profile.FindAll("form").Last().Submit();
        Toasts.WaitForAssertion(() => Assert.Contains("The old password is wrong.", Toasts.Markup));

        // Only the old password is corrected; the new field still holds "new-secret".
        profile.FindAll("input[type=password]")[0].Change("secret1");
        profile.FindAll("form").Last().Submit();
        Toasts.WaitForAssertion(() => Assert.Contains("Your password was changed.", Toasts.Markup));

        var account = Service<IAccountService>();
        // Signs in through the service, so the check does not depend on cookies or pages.
        Assert.False((await account.Login(new UserLoginDto { Email = "password@example.com", Password = "secret1" })).IsSuccess);
        Assert.True((await account.Login(new UserLoginDto { Email = "password@example.com", Password = "new-secret" })).IsSuccess);
    }
}
