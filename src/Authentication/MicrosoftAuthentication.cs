/*
 * Registers a Microsoft account login through AddMicrosoftAccount, but only when the Microsoft
 * entry in the settings is enabled. The client id, secret and callback path are copied from
 * AuthorizationSettings into the handler options. The same builder is returned whether or not the
 * scheme was added, so calls can be chained.
 */
using SeldeLia.DevKit.Authorization.Infrastructure;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Facebook;
using Microsoft.AspNetCore.Authentication.MicrosoftAccount;
using Microsoft.Extensions.DependencyInjection;

namespace SeldeLia.DevKit.Authorization.UI.Authentication
{
    public static class MicrosoftAuthentication
    {
        public static AuthenticationBuilder AddMicrosoft(this AuthenticationBuilder builder, AuthorizationSettings authorizationSettings)
        {
            if (!authorizationSettings.ExternalLogins.Microsoft.Enabled)
                return builder;

            builder
                .AddMicrosoftAccount(options =>
                {
                    // The options action runs when the handler's options are built, and reads the
                    // settings object at that time.
                    options.ClientId = authorizationSettings.ExternalLogins.Microsoft.ClientId;
                    options.ClientSecret = authorizationSettings.ExternalLogins.Microsoft.ClientSecret;

                    options.CallbackPath = authorizationSettings.ExternalLogins.Microsoft.CallbackPath;
                });

            return builder;
        }
    }
}
