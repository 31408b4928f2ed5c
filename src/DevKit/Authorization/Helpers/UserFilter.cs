using System.ComponentModel.DataAnnotations;

namespace SeldeLia.DevKit.Authorization.Helpers;

/// <summary>
/// Narrows the users list to users in one state.
/// </summary>
public enum UserFilter
{
    [Display(Name = "Banned")]
    Banned,

    [Display(Name = "Email confirmed")]
    EmailConfirmed,

    [Display(Name = "Mobile confirmed")]
    MobileConfirmed,

    [Display(Name = "Two-step sign-in on")]
    TwoFactorEnabled
}
