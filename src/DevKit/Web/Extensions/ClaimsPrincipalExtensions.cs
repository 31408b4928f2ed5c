using System.Security.Claims;

namespace SeldeLia.DevKit.Web.Extensions;

public static class ClaimsPrincipalExtensions
{
    /// <summary>
    /// The claim that carries one permission of an operator's roles; each permission is also a
    /// policy of the same name.
    /// </summary>
    public const string PermissionClaimType = "Permission";

    public static bool HasPermission(this ClaimsPrincipal user, string permission) => user.HasClaim(PermissionClaimType, permission);
}
