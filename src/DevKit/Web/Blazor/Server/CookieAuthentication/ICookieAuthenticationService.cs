namespace SeldeLia.DevKit.Web.Blazor.Server.CookieAuthentication;

/// <summary>
/// Signs users in and out with the authentication cookie of the current request.
/// </summary>
public interface ICookieAuthenticationService
{
    bool IsAuthenticated();

    Task SignInAsync(string userId, string name, string email, string role, bool isPersistent,
        IEnumerable<string> roles = null, IEnumerable<string> permissions = null);

    Task SignOutAsync();
}
