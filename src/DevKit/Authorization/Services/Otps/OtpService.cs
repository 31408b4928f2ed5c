using System.Security.Cryptography;
using Microsoft.EntityFrameworkCore;
using SeldeLia.DevKit.Authorization.Domain.Users;
using SeldeLia.DevKit.Authorization.Dtos.Account;
using SeldeLia.DevKit.Authorization.Dtos.Otps;
using SeldeLia.DevKit.Authorization.Dtos.Users;
using SeldeLia.DevKit.Authorization.Infrastructure;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Core.Helpers;
using Stubs.Outbox;

namespace SeldeLia.DevKit.Authorization.Services.Otps;

public interface IOtpService
{
    Task<Result<CreatedEntityDto>> SendTwoFactorOtp(SendOtpDto input);

    Task<Result<CreatedEntityDto>> SendConfirmationOtp(SendOtpDto input);

    Task<Result<GetOtpDto>> GetOtpById(string otpId);

    Task<Result<GetAuthenticationDto>> VerifyOtp(string otpId, VerifyOtpDto input);
}

public class OtpService(AuthorizationDbContext db, OutboxSender sender) : IOtpService
{
    /// <summary>
    /// How long a code can be used after it is sent.
    /// </summary>
    public static readonly TimeSpan Lifetime = TimeSpan.FromMinutes(10);

    /// <summary>
    /// The code goes only to one of the user's confirmed contacts.
    /// </summary>
    public Task<Result<CreatedEntityDto>> SendTwoFactorOtp(SendOtpDto input) =>
        Send(input, OtpType.TwoFactor, true, "The code can only be sent to a confirmed email or mobile of yours.");

    /// <summary>
    /// The code goes only to the user's own email or mobile while it is unconfirmed.
    /// </summary>
    public Task<Result<CreatedEntityDto>> SendConfirmationOtp(SendOtpDto input) =>
        Send(input, OtpType.Confirmation, false, "The code can only be sent to an unconfirmed email or mobile of yours.");

    public async Task<Result<GetOtpDto>> GetOtpById(string otpId)
    {
        var otp = await db.Otps.FirstOrDefaultAsync(o => o.Id == otpId);

        return otp is null
            ? Result<GetOtpDto>.Failure("The code was not found.")
            : Result<GetOtpDto>.Success(ToDto(otp));
    }

    /// <summary>
    /// A code is accepted once, before it expires, and only when it matches. A confirmation code
    /// marks its contact confirmed. Any accepted code sets the user's two-factor state back to
    /// Active.
    /// </summary>
    public async Task<Result<GetAuthenticationDto>> VerifyOtp(string otpId, VerifyOtpDto input)
    {
        var otp = await db.Otps.FirstOrDefaultAsync(o => o.Id == otpId);

        if (otp is null)
            return Result<GetAuthenticationDto>.Failure("The code was not found.");

        if (otp.IsUsed)
            return Result<GetAuthenticationDto>.Failure("The code has already been used.");

        if (otp.ExpirationTime < DateTime.Now)
            return Result<GetAuthenticationDto>.Failure("The code has expired.");

        if (otp.Code != input.Code?.Trim())
            return Result<GetAuthenticationDto>.Failure("The code is wrong.");

        await db.Otps.Where(o => o.Id == otp.Id).ExecuteUpdateAsync(s => s.SetProperty(o => o.IsUsed, true));

        var users = db.Users.Where(u => u.Id == otp.UserId);

        if (otp.Type == OtpType.Confirmation)
        {
            await users.Where(u => u.Email == otp.Contact).ExecuteUpdateAsync(s => s.SetProperty(u => u.EmailConfirmed, true));
            await users.Where(u => u.Mobile == otp.Contact).ExecuteUpdateAsync(s => s.SetProperty(u => u.MobileConfirmed, true));
        }

        await users.ExecuteUpdateAsync(s => s.SetProperty(u => u.TwoFactorState, TwoFactorState.Active));

        return Result<GetAuthenticationDto>.Success(new GetAuthenticationDto { User = GetUserDto.From(await users.FirstAsync()) });
    }

    /// <summary>
    /// Creates a six-digit code, sends it to the contact and sets the user's two-factor state to
    /// Pending, until a code is verified or the user's next accepted sign-in.
    /// </summary>
    public async Task<GetOtpDto> Issue(User user, OtpType type, string contact)
    {
        var otp = new Otp
        {
            UserId = user.Id,
            Type = type,
            Contact = contact,
            Code = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6"),
            ExpirationTime = DateTime.Now.Add(Lifetime)
        };

        db.Otps.Add(otp);
        await db.SaveChangesAsync();

        await db.Users.Where(u => u.Id == user.Id).ExecuteUpdateAsync(s => s.SetProperty(u => u.TwoFactorState, TwoFactorState.Pending));

        await sender.Send(contact, $"Your code is {otp.Code}. It can be used once, within {Lifetime.TotalMinutes} minutes.");

        return ToDto(otp);
    }

    /// <summary>
    /// Issues the code when the contact is the user's own email or mobile in the confirmation
    /// state the code type asks for.
    /// </summary>
    private async Task<Result<CreatedEntityDto>> Send(SendOtpDto input, OtpType type, bool confirmed, string refusal)
    {
        var user = await db.Users.FirstOrDefaultAsync(u => u.Id == input.UserId);

        if (user is null)
            return Result<CreatedEntityDto>.Failure("The user was not found.");

        var ownContact = (input.Contact == user.Email && user.EmailConfirmed == confirmed)
                         || (!string.IsNullOrWhiteSpace(user.Mobile) && input.Contact == user.Mobile && user.MobileConfirmed == confirmed);

        if (!ownContact)
            return Result<CreatedEntityDto>.Failure(refusal);

        var otp = await Issue(user, type, input.Contact);

        return Result<CreatedEntityDto>.Success(new CreatedEntityDto { EntityId = otp.Id }, $"A code was sent to {otp.Contact}.");
    }

    private static GetOtpDto ToDto(Otp otp) => new() { Id = otp.Id, Type = otp.Type, Contact = otp.Contact };
}
