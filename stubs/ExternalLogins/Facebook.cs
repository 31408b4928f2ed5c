// Stand-in for the Microsoft.AspNetCore.Authentication.Facebook package, which is not served for
// ASP.NET Core 10: the options the program sets, on ASP.NET Core's OAuth handler, giving the email,
// name and first-name claims.
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Facebook;
using Microsoft.AspNetCore.Authentication.OAuth;
using Stubs.ExternalLogins;

namespace Microsoft.AspNetCore.Authentication.Facebook
{
    public class FacebookOptions : OAuthOptions
    {
        public FacebookOptions()
        {
            CallbackPath = "/signin-facebook";
            AuthorizationEndpoint = "https://www.facebook.com/dialog/oauth";
            TokenEndpoint = "https://graph.facebook.com/oauth/access_token";
            UserInformationEndpoint = "https://graph.facebook.com/me?fields=id,name,email,first_name";
            Scope.Add("email");
            // Only four claims are mapped here. Facebook's own package maps more fields, such as
            // last_name and gender, and uses versioned Graph endpoints.
            ClaimActions.MapJsonKey(ClaimTypes.NameIdentifier, "id");
            ClaimActions.MapJsonKey(ClaimTypes.Name, "name");
            ClaimActions.MapJsonKey(ClaimTypes.Email, "email");
            ClaimActions.MapJsonKey("urn:facebook:first_name", "first_name");
        }

        public string AppId { get => ClientId; set => ClientId = value; }

        public string AppSecret { get => ClientSecret; set => ClientSecret = value; }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class FacebookExtensions
    {
        public static AuthenticationBuilder AddFacebook(this AuthenticationBuilder builder, Action<FacebookOptions> configureOptions) =>
            builder.AddOAuth<FacebookOptions, UserInformationHandler<FacebookOptions>>("Facebook", "Facebook", configureOptions);
    }
}
