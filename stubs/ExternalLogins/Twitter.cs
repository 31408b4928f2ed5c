// Stand-in for the Microsoft.AspNetCore.Authentication.Twitter package, which is not served for
// ASP.NET Core 10: the options the program sets, on ASP.NET Core's OAuth handler, giving the email
// and name claims.
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.OAuth;
using Microsoft.AspNetCore.Authentication.Twitter;
using Stubs.ExternalLogins;

namespace Microsoft.AspNetCore.Authentication.Twitter
{
    public class TwitterOptions : OAuthOptions
    {
        public TwitterOptions()
        {
            CallbackPath = "/signin-twitter";
            AuthorizationEndpoint = "https://twitter.com/i/oauth2/authorize";
            TokenEndpoint = "https://api.twitter.com/2/oauth2/token";
            UserInformationEndpoint = "https://api.twitter.com/1.1/account/verify_credentials.json?include_email=true";
            ClaimActions.MapJsonKey(ClaimTypes.NameIdentifier, "id");
            ClaimActions.MapJsonKey(ClaimTypes.Name, "name");
            ClaimActions.MapJsonKey(ClaimTypes.Email, "email");
        }

        public string ConsumerKey { get => ClientId; set => ClientId = value; }

        public string ConsumerSecret { get => ClientSecret; set => ClientSecret = value; }

        /// <summary>
        /// Set by the program; the user-information endpoint named here always answers with the
        /// email.
        /// </summary>
        public bool RetrieveUserDetails { get; set; }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class TwitterExtensions
    {
        public static AuthenticationBuilder AddTwitter(this AuthenticationBuilder builder, Action<TwitterOptions> configureOptions) =>
            builder.AddOAuth<TwitterOptions, UserInformationHandler<TwitterOptions>>("Twitter", "Twitter", configureOptions);
    }
}
