/*
 * Shapes for reading, changing and searching users. GetUserDto.From copies a User entity into the
 * flat view the screens show. It wraps the times in DateTimeValue and gathers the confirmation,
 * two-factor and ban flags into a nested account part. Each change DTO carries one validated
 * field. The search input holds the filter, sort, date range and paging that the user search
 * reads.
 */
using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Authorization.Domain.Users;
using SeldeLia.DevKit.Authorization.Helpers;
using SeldeLia.DevKit.Core.Helpers;

namespace SeldeLia.DevKit.Authorization.Dtos.Users;

public class GetUserDto
{
    public string Id { get; set; }

    public string Name { get; set; }

    public string Email { get; set; }

    public string Mobile { get; set; }

    public UserType Type { get; set; }

    /// <summary>
    /// Starts as an empty account, so the property is not null on a DTO made with new rather than
    /// through From.
    /// </summary>
    public GetUserAccountDto Account { get; set; } = new();

    /// <summary>
    /// Orders and subscriptions belong to other modules that this program does not have, so
    /// these stay 0 and false.
    /// </summary>
    public int OrdersCount { get; set; }

    public bool HasAnyActiveSubscription { get; set; }

    public DateTimeValue CreationTime { get; set; } = new();

    /// <summary>
    /// CreationTime is always wrapped. A user with no LastLoginTime gets a null LastLoginTime
    /// rather than an empty DateTimeValue.
    /// </summary>
    public static GetUserDto From(User user) => new()
    {
        Id = user.Id,
        Name = user.Name,
        Email = user.Email,
        Mobile = user.Mobile,
        Type = user.Type,
        CreationTime = new DateTimeValue { Value = user.CreationTime },
        Account = new GetUserAccountDto
        {
            EmailConfirmed = user.EmailConfirmed,
            MobileConfirmed = user.MobileConfirmed,
            TwoFactorEnabled = user.TwoFactorEnabled,
            TwoFactorState = user.TwoFactorState,
            IsBanned = user.IsBanned,
            LastLoginTime = user.LastLoginTime is { } time ? new DateTimeValue { Value = time } : null
        }
    };
}

public class GetUserAccountDto
{
    public bool EmailConfirmed { get; set; }

    public bool MobileConfirmed { get; set; }

    public bool TwoFactorEnabled { get; set; }

    public TwoFactorState TwoFactorState { get; set; }

    public bool IsBanned { get; set; }

    /// <summary>
    /// Null for a user who has never signed in.
    /// </summary>
    public DateTimeValue LastLoginTime { get; set; }
}

public class ChangeUserEmailDto
{
    [Required, EmailAddress]
    public string Email { get; set; }
}

public class ChangeUserMobileDto
{
    [Required, Phone]
    public string Mobile { get; set; }
}

public class ChangeUserNameDto
{
    [Required]
    public string Name { get; set; }
}

public class SearchUsersInputDto
{
    public string Term { get; set; }

    public UserFilter? Filter { get; set; }

    public SortOrder SortOrder { get; set; }

    public DateTime? FromDateTime { get; set; }

    public DateTime? ToDateTime { get; set; }

    /// <summary>
    /// Page numbers count from 1, and the defaults ask for the first ten users.
    /// </summary>
    public int PageNumber { get; set; } = 1;

    public int RecordsPerPage { get; set; } = 10;
}
