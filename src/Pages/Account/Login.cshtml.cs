using SeldeLia.DevKit.Authorization.Resources;
using SeldeLia.DevKit.Authorization.Services.Users;
using SeldeLia.DevKit.Authorization.UI.Resources;
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Infrastructure.Exceptions;
using SeldeLia.DevKit.Web.Blazor.Server.CookieAuthentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace SeldeLia.DevKit.Authorization.UI.Pages.Account;

[AllowAnonymous]
public partial class LoginModel(ICookieAuthenticationService cookieAuthenticationService, IUserService userService) : PageModel
{
    public async Task<IActionResult> OnGet()
    {
        if (cookieAuthenticationService.IsAuthenticated())
            return Redirect("/");

        // Without a returnUrl, reload with returnUrl=/ so the form, which posts back to the
        // current URL, always carries one into OnPostAsync.
        if (Request.Query["returnUrl"].ToString().IsNullOrEmptyOrWhiteSpace())
            return Redirect("/login?returnUrl=/");

        // Clears any leftover cookie before the form is shown.
        await cookieAuthenticationService.SignOutAsync();

        return Page();
    }

    public async Task<IActionResult> OnPostAsync()
    {
        if (!ModelState.IsValid)
            return Page();

        var returnUrl = Request.Query["returnUrl"].ToString();
        if (returnUrl.IsNullOrEmptyOrWhiteSpace())
            returnUrl = "/";

        try
        {
            await userService.ExecuteLoginAsync(Input, Request.HttpContext.Connection);
            // LocalRedirect throws for a non-local URL, and the general catch below turns that
            // into a form error.
            return LocalRedirect(returnUrl);
        }
        catch (NotFoundException)
        {
            ModelState.AddModelError("", AuthorizationUILocalizer[AuthorizationUIResource.Login_Page_Invalid_Login]);
        }
        catch (Exception ex)
        {
            ModelState.AddModelError("", ex.Message);
        }

        return Page();
    }
}
