/*
 * Shapes for one-time codes: the code record returned after sending, the request naming the user
 * and the contact to send to, and the typed code to check.
 */
using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Authorization.Domain.Users;

namespace SeldeLia.DevKit.Authorization.Dtos.Otps;

public class GetOtpDto
{
    public string Id { get; set; }

    public OtpType Type { get; set; }

    public string Contact { get; set; }
}

public class SendOtpDto
{
    public string UserId { get; set; }

    /// <summary>
    /// The email or mobile the code goes to.
    /// </summary>
    [Required]
    public string Contact { get; set; }

    public static SendOtpDto Create(string userId, string contact) => new() { UserId = userId, Contact = contact };
}

public class VerifyOtpDto
{
    [Required]
    public string Code { get; set; }
}
