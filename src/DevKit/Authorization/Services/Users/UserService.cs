using Microsoft.EntityFrameworkCore;
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Authorization.Domain.Users;
using SeldeLia.DevKit.Authorization.Dtos.Users;
using SeldeLia.DevKit.Authorization.Helpers;
using SeldeLia.DevKit.Authorization.Infrastructure;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Core.Helpers;

namespace SeldeLia.DevKit.Authorization.Services.Users;

public interface IUserService
{
    Task<Result<GetUserDto>> GetUserById(string id);

    Task<Result> ChangeName(ChangeUserNameDto input);

    Task<Result> ChangeEmail(ChangeUserEmailDto input);

    Task<Result> ChangeMobile(ChangeUserMobileDto input);

    Task<Result<SearchOutputDto<GetUserDto>>> SearchUsers(SearchUsersInputDto input);
}

public class UserService(AuthorizationDbContext db, ICurrentUser currentUser) : IUserService
{
    public async Task<Result<GetUserDto>> GetUserById(string id)
    {
        var user = await db.Users.FirstOrDefaultAsync(u => u.Id == id);

        return user is null
            ? Result<GetUserDto>.Failure("The user was not found.")
            : Result<GetUserDto>.Success(GetUserDto.From(user));
    }

    public async Task<Result> ChangeName(ChangeUserNameDto input)
    {
        await CurrentUsers().ExecuteUpdateAsync(s => s.SetProperty(u => u.Name, input.Name));

        return Result.Success("Your name was changed.");
    }

    /// <summary>
    /// An email that another user has is refused; the new email is unconfirmed.
    /// </summary>
    public async Task<Result> ChangeEmail(ChangeUserEmailDto input)
    {
        if (await db.Users.AnyAsync(u => u.Email == input.Email && u.Id != currentUser.GetUserId()))
            return Result.Failure("This email is already used by another account.");

        await CurrentUsers().ExecuteUpdateAsync(s => s.SetProperty(u => u.Email, input.Email).SetProperty(u => u.EmailConfirmed, false));

        return Result.Success("Your email was changed.");
    }

    /// <summary>
    /// A mobile that another user has is refused; the new mobile is unconfirmed.
    /// </summary>
    public async Task<Result> ChangeMobile(ChangeUserMobileDto input)
    {
        if (await db.Users.AnyAsync(u => u.Mobile == input.Mobile && u.Id != currentUser.GetUserId()))
            return Result.Failure("This mobile is already used by another account.");

        await CurrentUsers().ExecuteUpdateAsync(s => s.SetProperty(u => u.Mobile, input.Mobile).SetProperty(u => u.MobileConfirmed, false));

        return Result.Success("Your mobile was changed.");
    }

    /// <summary>
    /// Users (not operators) whose name, email or mobile contain the term, in the chosen state,
    /// created in the date range (both days included), ordered by creation time, one page.
    /// </summary>
    public async Task<Result<SearchOutputDto<GetUserDto>>> SearchUsers(SearchUsersInputDto input)
    {
        var users = db.Users.Where(u => u.Type == UserType.User);

        if (!string.IsNullOrWhiteSpace(input.Term))
            users = users.Where(u => u.Name.Contains(input.Term) || u.Email.Contains(input.Term) || u.Mobile.Contains(input.Term));

        users = input.Filter switch
        {
            UserFilter.Banned => users.Where(u => u.IsBanned),
            UserFilter.EmailConfirmed => users.Where(u => u.EmailConfirmed),
            UserFilter.MobileConfirmed => users.Where(u => u.MobileConfirmed),
            UserFilter.TwoFactorEnabled => users.Where(u => u.TwoFactorEnabled),
            _ => users
        };

        return Result<SearchOutputDto<GetUserDto>>.Success(await Page(users, input.FromDateTime, input.ToDateTime, input.SortOrder, input.PageNumber, input.RecordsPerPage));
    }

    /// <summary>
    /// The date range, the order by creation time and one page of the users, with their count.
    /// The operators list pages its operators the same way.
    /// </summary>
    public static async Task<SearchOutputDto<GetUserDto>> Page(IQueryable<User> users, DateTime? from, DateTime? to, SortOrder sortOrder, int pageNumber, int recordsPerPage)
    {
        if (from is not null)
            users = users.Where(u => u.CreationTime >= from.Value.Date);

        if (to is not null)
            users = users.Where(u => u.CreationTime < to.Value.Date.AddDays(1));

        users = sortOrder == SortOrder.Ascending ? users.OrderBy(u => u.CreationTime) : users.OrderByDescending(u => u.CreationTime);

        var total = await users.CountAsync();
        var page = await users.Skip((Math.Max(pageNumber, 1) - 1) * recordsPerPage).Take(recordsPerPage).ToListAsync();

        return new SearchOutputDto<GetUserDto> { Items = page.Select(GetUserDto.From).ToList(), TotalRecords = total };
    }

    private IQueryable<User> CurrentUsers() => db.Users.Where(u => u.Id == currentUser.GetUserId());
}
