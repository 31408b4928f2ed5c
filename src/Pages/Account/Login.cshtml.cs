/*
 * Handles GET for the login page: it checks the login setting, sends signed-in users home, makes
 * sure a returnUrl is present, then signs out before rendering.
 */
using SeldeLia.DevKit.Authorization.Resources;
using SeldeLia.DevKit.Authorization.Services.Users;
using SeldeLia.DevKit.Authorization.UI.Resources;
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Web.Blazor.Server.CookieAuthentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace SeldeLia.DevKit.Authorization.UI.Pages.Account;

public partial class LoginModel
{
    public async Task<IActionResult> OnGet()
    {
        // When login is disabled in settings, the page is never rendered; the request goes to a
        // fixed local path instead.
        if (!_authorizationSettings.Settings.EnableLogin)
            return LocalRedirect("/non-existent-page");

        if (_cookieAuthenticationService.IsAuthenticated())
            return Redirect("/");

        // A missing or whitespace returnUrl loops back with returnUrl=/, so the rendered page
        // always carries one.
        if (Request.Query["returnUrl"].ToString().IsNullOrEmptyOrWhiteSpace())
            return Redirect("/login?returnUrl=/");

        // This is reached only when IsAuthenticated() was false.
        await _cookieAuthenticationService.SignOutAsync();

        return Page();
    }
}
