/*
 * Registers Facebook as an external login on the authentication builder, but only when the
 * settings enable it. The app id, secret and callback path are copied from AuthorizationSettings
 * into the handler options. The same builder is returned whether or not Facebook was added, so
 * calls can be chained.
 */
using SeldeLia.DevKit.Authorization.Infrastructure;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Facebook;
using Microsoft.Extensions.DependencyInjection;

namespace SeldeLia.DevKit.Authorization.UI.Authentication
{
    public static class FacebookAuthentication
    {
        public static AuthenticationBuilder AddFacebook(this AuthenticationBuilder builder, AuthorizationSettings authorizationSettings)
        {
            if (!authorizationSettings.ExternalLogins.Facebook.Enabled)
                return builder;

            builder
                .AddFacebook(options =>
                {
                    // The options action runs when the handler's options are built, and reads the
                    // settings object at that time.
                    options.AppId = authorizationSettings.ExternalLogins.Facebook.AppId;
                    options.AppSecret = authorizationSettings.ExternalLogins.Facebook.AppSecret;

                    options.CallbackPath = authorizationSettings.ExternalLogins.Facebook.CallbackPath;
                });

            return builder;
        }
    }
}
