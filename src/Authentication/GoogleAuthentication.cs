/*
 * Registers Google as an external login on the authentication builder, but only when the settings
 * enable it. The client id, secret and callback path are copied from AuthorizationSettings into
 * the handler options. The same builder is returned whether or not Google was added, so calls can
 * be chained.
 */
using SeldeLia.DevKit.Authorization.Infrastructure;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Google;
using Microsoft.Extensions.DependencyInjection;

namespace SeldeLia.DevKit.Authorization.UI.Authentication
{
    public static class GoogleAuthentication
    {
        public static AuthenticationBuilder AddGoogle(this AuthenticationBuilder builder, AuthorizationSettings authorizationSettings)
        {
            if (!authorizationSettings.ExternalLogins.Google.Enabled)
                return builder;

            builder
                .AddGoogle(options =>
                {
                    // The options action runs when the handler's options are built, and reads the
                    // settings object at that time.
                    options.ClientId = authorizationSettings.ExternalLogins.Google.ClientId;
                    options.ClientSecret = authorizationSettings.ExternalLogins.Google.ClientSecret;

                    options.CallbackPath = authorizationSettings.ExternalLogins.Google.CallbackPath;
                });

            return builder;
        }
    }
}
