namespace SeldeLia.DevKit.Authorization.Domain.Users;

public enum OtpType
{
    TwoFactor,
    Confirmation
}

/// <summary>
/// A one-time code sent to one contact of a user.
/// </summary>
public class Otp
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");

    public string UserId { get; set; }

    public OtpType Type { get; set; }

    public string Contact { get; set; }

    public string Code { get; set; }

    public DateTime ExpirationTime { get; set; }

    public bool IsUsed { get; set; }
}
