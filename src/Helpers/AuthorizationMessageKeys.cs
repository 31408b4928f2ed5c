/*
 * Defines constant keys for account and role messages; each key's string value is identical to its
 * constant name.
 */
namespace SeldeLia.DevKit.Authorization.UI.Helpers;

public static class AuthorizationMessageKeys
{
    public const string EMAIL_CHANGED = "EMAIL_CHANGED";
    public const string MOBILE_CHANGED = "MOBILE_CHANGED";
    public const string ROLE_CREATED = "ROLE_CREATED";
    public const string ROLE_UPDATED = "ROLE_UPDATED";
    public const string USER_REGISTERED = "USER_REGISTERED";
}
