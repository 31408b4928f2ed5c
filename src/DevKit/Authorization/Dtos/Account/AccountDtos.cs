/*
 * Request and response shapes for signing in, registering and changing or resetting a password.
 * The attributes are data annotations that model validation checks before any service sees the
 * values.
 */
using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Authorization.Dtos.Otps;
using SeldeLia.DevKit.Authorization.Dtos.Users;

namespace SeldeLia.DevKit.Authorization.Dtos.Account;

/// <summary>
/// The user who signed in or registered, and the email confirmation code issued for them, if any.
/// </summary>
public class GetAuthenticationDto
{
    public GetUserDto User { get; set; }

    public GetOtpDto Otp { get; set; }
}

public class UserLoginDto
{
    [Required, EmailAddress]
    public string Email { get; set; }

    [Required, DataType(DataType.Password)]
    public string Password { get; set; }
}

public class RegisterUserDto
{
    [Required]
    public string Name { get; set; }

    [Required, EmailAddress]
    public string Email { get; set; }

    /// <summary>
    /// Registration rejects a password shorter than six characters. UserLoginDto has no length
    /// rule, so it only requires that a password is present.
    /// </summary>
    [Required, MinLength(6), DataType(DataType.Password)]
    public string Password { get; set; }
}

public class ResetUserPasswordDto
{
    [Required, EmailAddress]
    public string Email { get; set; }
}

public class ChangeUserPasswordDto
{
    [Required]
    public string OldPassword { get; set; }

    [Required, MinLength(6)]
    public string NewPassword { get; set; }
}
