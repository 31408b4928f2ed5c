namespace SeldeLia.DevKit.Authorization.Domain.Users;

public enum UserType
{
    User,
    Operator
}

/// <summary>
/// Active while no code is pending; issuing any code sets Pending, and a verified code or a new
/// accepted sign-in sets Active again.
/// </summary>
public enum TwoFactorState
{
    Active,
    Pending
}

public class User
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");

    public string Name { get; set; }

    public string Email { get; set; }

    public string Mobile { get; set; } = "";

    public UserType Type { get; set; }

    public DateTime CreationTime { get; set; } = DateTime.Now;

    /// <summary>
    /// Null for a user who signs in only through an external provider.
    /// </summary>
    public string PasswordHash { get; set; }

    public bool EmailConfirmed { get; set; }

    public bool MobileConfirmed { get; set; }

    public bool TwoFactorEnabled { get; set; }

    public TwoFactorState TwoFactorState { get; set; }

    public bool IsBanned { get; set; }

    public DateTime? LastLoginTime { get; set; }

    /// <summary>
    /// The system names of an operator's roles.
    /// </summary>
    public List<string> Roles { get; set; } = [];
}
