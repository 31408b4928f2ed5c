/*
 * Adds Twitter external login to an authentication builder only when the settings enable it,
 * copying the consumer key, secret and callback path from the settings into the handler options.
 */
using SeldeLia.DevKit.Authorization.Infrastructure;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.DependencyInjection;

namespace SeldeLia.DevKit.Authorization.UI.Authentication;

public static class TwitterAuthentication
{
    public static AuthenticationBuilder AddTwitter(this AuthenticationBuilder builder, AuthorizationSettings authorizationSettings)
    {
        // When Twitter is disabled, the builder is returned unchanged so that callers can keep
        // chaining registrations.
        if (!authorizationSettings.ExternalLogins.Twitter.Enabled)
        {
            return builder;
        }
        builder.AddTwitter(options =>
        {
            options.ConsumerKey = authorizationSettings.ExternalLogins.Twitter.ConsumerKey;
            options.ConsumerSecret = authorizationSettings.ExternalLogins.Twitter.ConsumerSecret;
            options.CallbackPath = authorizationSettings.ExternalLogins.Twitter.CallbackPath;
            // Asks the handler to fetch extra user details after sign-in.
            options.RetrieveUserDetails = true;
        });
        return builder;
    }
}
