using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;

namespace SeldeLia.DevKit.Web.Blazor.Server.CookieAuthentication;

public class CookieAuthenticationService(IHttpContextAccessor httpContextAccessor) : ICookieAuthenticationService
{
    /// <summary>
    /// The claim that carries one permission of an operator's roles; each permission is also a
    /// policy of the same name.
    /// </summary>
    public const string PERMISSION_CLAIM_TYPE = "Permission";

    private HttpContext HttpContext => httpContextAccessor.HttpContext;

    public bool IsAuthenticated() => HttpContext.User.Identity?.IsAuthenticated == true;

    /// <summary>
    /// The cookie carries the id, name, email and role, then one role claim for each of the
    /// operator's roles and one permission claim for each of their permissions.
    /// </summary>
    public async Task SignInAsync(string userId, string name, string email, string role, bool isPersistent,
        IEnumerable<string> roles = null, IEnumerable<string> permissions = null)
    {
        var claims = new List<Claim>
        {
            new(ClaimTypes.NameIdentifier, userId),
            new(ClaimTypes.Name, name),
            new(ClaimTypes.Email, email),
            new(ClaimTypes.Role, role)
        };
        claims.AddRange((roles ?? []).Select(r => new Claim(ClaimTypes.Role, r)));
        claims.AddRange((permissions ?? []).Select(p => new Claim(PERMISSION_CLAIM_TYPE, p)));

        var principal = new ClaimsPrincipal(new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme));

        await HttpContext.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme, principal,
            new AuthenticationProperties { IsPersistent = isPersistent });
    }

    public Task SignOutAsync() => HttpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);
}
