using System.Security.Claims;
using Blazored.Modal;
using Blazored.Toast;
using Bunit;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using SeldeLia.DevKit.Web.Blazor.Server.CookieAuthentication;

namespace SeldeLia.DevKit.Authorization.UI.Tests;

/// <summary>
/// Renders components with the services of the real start (one scope, as one circuit), with the
/// modal host and the toasts of the layout beside them.
/// </summary>
public abstract class ComponentTests : BunitContext, IClassFixture<AppFactory>
{
    protected readonly AppFactory App;
    protected readonly IServiceScope Scope;

    protected ComponentTests(AppFactory app)
    {
        App = app;
        Scope = app.Services.CreateScope();
        Services.AddFallbackServiceProvider(Scope.ServiceProvider);
        Modals = Render<ModalHost>();
        Toasts = Render<BlazoredToasts>();
    }

    protected IRenderedComponent<ModalHost> Modals { get; }

    protected IRenderedComponent<BlazoredToasts> Toasts { get; }

    protected T Service<T>() where T : notnull => Scope.ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// Gives the circuit a signed-in user, as the cookie does for a real circuit.
    /// </summary>
    protected void SignInAs(string userId, params string[] permissions)
    {
        var claims = permissions.Select(p => new Claim(CookieAuthenticationService.PERMISSION_CLAIM_TYPE, p))
            .Append(new Claim(ClaimTypes.NameIdentifier, userId));
        var user = new ClaimsPrincipal(new ClaimsIdentity(claims, "Test"));

        ((IHostEnvironmentAuthenticationStateProvider)Service<AuthenticationStateProvider>())
            .SetAuthenticationState(Task.FromResult(new AuthenticationState(user)));
    }

    /// <summary>
    /// Clicks the button with this text in the open dialog.
    /// </summary>
    protected void ClickInDialog(string text) =>
        Modals.WaitForElements("button").Single(b => b.TextContent.Trim() == text).Click();

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        Scope.Dispose();
    }
}
