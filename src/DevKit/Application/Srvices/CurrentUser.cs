using System.Security.Claims;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Http;
using SeldeLia.DevKit.Web.Blazor.Server.CookieAuthentication;

namespace SeldeLia.DevKit.Application.Srvices;

/// <summary>
/// Reads the user from the HTTP request, or, inside a Blazor circuit where no request is at hand,
/// from the circuit's authentication state.
/// </summary>
public class CurrentUser(IHttpContextAccessor httpContextAccessor, AuthenticationStateProvider authenticationStateProvider) : ICurrentUser
{
    private ClaimsPrincipal User => httpContextAccessor.HttpContext?.User
                                    ?? authenticationStateProvider.GetAuthenticationStateAsync().GetAwaiter().GetResult().User;

    public string GetUserId() => User.FindFirstValue(ClaimTypes.NameIdentifier);

    public bool HasPermission(string permission) => User.HasClaim(CookieAuthenticationService.PERMISSION_CLAIM_TYPE, permission);
}
