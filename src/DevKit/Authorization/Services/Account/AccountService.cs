using System.Security.Cryptography;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Authorization.Domain.Users;
using SeldeLia.DevKit.Authorization.Dtos.Account;
using SeldeLia.DevKit.Authorization.Dtos.Users;
using SeldeLia.DevKit.Authorization.Infrastructure;
using SeldeLia.DevKit.Authorization.Services.Otps;
using SeldeLia.DevKit.Core.Helpers;
using Stubs.Outbox;

namespace SeldeLia.DevKit.Authorization.Services.Account;

public interface IAccountService
{
    Task<Result<GetAuthenticationDto>> Login(UserLoginDto input);

    Task<Result<GetAuthenticationDto>> LoginOrRegisterWithoutPassword(string email, string name);

    Task<Result<GetAuthenticationDto>> RegisterUser(RegisterUserDto input);

    Task<Result> ResetUserPassword(ResetUserPasswordDto input);

    Task<Result> ChangeUserPassword(ChangeUserPasswordDto input);

    Task<Result> SetUserTwoFactor(string userId, bool enabled);

    Task<Result> SetUserIsBanned(string userId, bool isBanned);
}

public class AccountService(
    AuthorizationDbContext db,
    AuthorizationSettings authorizationSettings,
    OtpService otpService,
    ICurrentUser currentUser,
    OutboxSender sender) : IAccountService
{
    private static readonly PasswordHasher<User> PasswordHasher = new();

    public async Task<Result<GetAuthenticationDto>> Login(UserLoginDto input)
    {
        var user = await FindByEmail(input.Email);

        if (!PasswordMatches(user, input.Password))
            return Result<GetAuthenticationDto>.Failure("Invalid email or password.");

        return await Authenticate(user);
    }

    /// <summary>
    /// Signs in the user with this email, or registers one of type User with no password.
    /// </summary>
    public async Task<Result<GetAuthenticationDto>> LoginOrRegisterWithoutPassword(string email, string name)
    {
        var user = await FindByEmail(email) ?? await Create(new User { Name = name, Email = email });

        return await Authenticate(user);
    }

    public async Task<Result<GetAuthenticationDto>> RegisterUser(RegisterUserDto input)
    {
        var user = await Register(new User { Name = input.Name, Email = input.Email }, input.Password);

        return user is null
            ? Result<GetAuthenticationDto>.Failure("This email is already registered.")
            : await Authenticate(user);
    }

    /// <summary>
    /// Stores the user with the password hashed, unless the email is already registered (then
    /// null). Operators, the first one at start among them, are registered the same way.
    /// </summary>
    public async Task<User> Register(User user, string password)
    {
        if (await FindByEmail(user.Email) is not null)
            return null;

        user.PasswordHash = PasswordHasher.HashPassword(user, password);

        return await Create(user);
    }

    /// <summary>
    /// Stores a new random password and sends it to the user's email.
    /// </summary>
    public async Task<Result> ResetUserPassword(ResetUserPasswordDto input)
    {
        var user = await FindByEmail(input.Email);

        if (user is null)
            return Result.Failure("No account has this email.");

        var password = RandomNumberGenerator.GetString("abcdefghijkmnpqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789", 12);

        await SetPassword(user, password);
        await sender.Send(user.Email, $"Your new password is {password}");

        return Result.Success($"A new password was sent to {user.Email}.");
    }

    /// <summary>
    /// Changes the signed-in user's password when the old one matches.
    /// </summary>
    public async Task<Result> ChangeUserPassword(ChangeUserPasswordDto input)
    {
        var user = await db.Users.FirstOrDefaultAsync(u => u.Id == currentUser.GetUserId());

        if (!PasswordMatches(user, input.OldPassword))
            return Result.Failure("The old password is wrong.");

        await SetPassword(user, input.NewPassword);

        return Result.Success("Your password was changed.");
    }

    public async Task<Result> SetUserTwoFactor(string userId, bool enabled) =>
        await db.Users.Where(u => u.Id == userId).ExecuteUpdateAsync(s => s.SetProperty(u => u.TwoFactorEnabled, enabled)) == 0
            ? Result.Failure("The user was not found.")
            : Result.Success();

    public async Task<Result> SetUserIsBanned(string userId, bool isBanned) =>
        await db.Users.Where(u => u.Id == userId).ExecuteUpdateAsync(s => s.SetProperty(u => u.IsBanned, isBanned)) == 0
            ? Result.Failure("The user was not found.")
            : Result.Success();

    /// <summary>
    /// A banned user is refused. An accepted sign-in starts afresh: the two-factor state goes back
    /// to Active, so a code left unused from an earlier attempt blocks nothing. While email
    /// confirmation is forced and the email is unconfirmed, a confirmation code is then issued and
    /// returned with the user.
    /// </summary>
    private async Task<Result<GetAuthenticationDto>> Authenticate(User user)
    {
        if (user.IsBanned)
            return Result<GetAuthenticationDto>.Failure("This account is banned.");

        var authentication = new GetAuthenticationDto();

        user.LastLoginTime = DateTime.Now;
        await db.Users.Where(u => u.Id == user.Id).ExecuteUpdateAsync(s => s
            .SetProperty(u => u.LastLoginTime, user.LastLoginTime)
            .SetProperty(u => u.TwoFactorState, TwoFactorState.Active));

        if (authorizationSettings.Settings.ForceEmailConfirmationOnRegister && !user.EmailConfirmed)
            authentication.Otp = await otpService.Issue(user, OtpType.Confirmation, user.Email);

        authentication.User = GetUserDto.From(await db.Users.FirstAsync(u => u.Id == user.Id));

        return Result<GetAuthenticationDto>.Success(authentication);
    }

    /// <summary>
    /// False for a missing user and for one without a password (registered through a provider).
    /// </summary>
    private static bool PasswordMatches(User user, string password) =>
        user?.PasswordHash is not null
        && PasswordHasher.VerifyHashedPassword(user, user.PasswordHash, password) != PasswordVerificationResult.Failed;

    private Task<User> FindByEmail(string email) => db.Users.FirstOrDefaultAsync(u => u.Email == email);

    private async Task<User> Create(User user)
    {
        db.Users.Add(user);
        await db.SaveChangesAsync();

        return user;
    }

    private Task SetPassword(User user, string password) =>
        db.Users.Where(u => u.Id == user.Id).ExecuteUpdateAsync(s => s.SetProperty(u => u.PasswordHash, PasswordHasher.HashPassword(user, password)));
}
