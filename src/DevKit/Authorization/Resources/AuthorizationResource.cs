/*
 * Holds resource keys for the authorization texts. Each value is its own name through nameof, so
 * renaming a constant also changes the key looked up in the resource file.
 */
namespace SeldeLia.DevKit.Authorization.Resources;

/// <summary>
/// The keys of AuthorizationResource.resx, the texts the screens show.
/// </summary>
public class AuthorizationResource
{
    public const string ActiveSubscription = nameof(ActiveSubscription);
    public const string Name = nameof(Name);
    public const string NoSubscription = nameof(NoSubscription);
    public const string PaidOrdersCount = nameof(PaidOrdersCount);
    public const string SubscriptionState = nameof(SubscriptionState);
    public const string User_Email = nameof(User_Email);
    public const string User_Mobile = nameof(User_Mobile);
    public const string User_Password = nameof(User_Password);
}
