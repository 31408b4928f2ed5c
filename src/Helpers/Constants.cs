/*
 * Holds string constants whose values match their own names, so EMAIL_CHANGED is "EMAIL_CHANGED".
 */
namespace SeldeLia.DevKit.Authorization.UI.Helpers;

public static class Constants
{
    public const string EMAIL_CHANGED = nameof(EMAIL_CHANGED);
    public const string MOBILE_CHANGED = nameof(MOBILE_CHANGED);
    public const string NAME_CHANGED = nameof(NAME_CHANGED);
    public const string OPERATOR_REGISTERED = nameof(OPERATOR_REGISTERED);
}
