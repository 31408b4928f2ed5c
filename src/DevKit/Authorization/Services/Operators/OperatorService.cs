/*
 * Reads, searches, registers and assigns roles to operators, meaning users whose Type is Operator.
 * Role data comes from the role accessor service, whose SystemName values are what a user's Roles
 * list holds. GetOperator and UpdateRoles both match against those names. Registration goes
 * through AccountService.Register. Search builds a filtered query and hands it to UserService.Page
 * for the date range, sort and paging. Every failure comes back as a Result, not an exception.
 */
using Microsoft.EntityFrameworkCore;
using SeldeLia.DevKit.Authorization.Domain.Users;
using SeldeLia.DevKit.Authorization.Dtos.Operators;
using SeldeLia.DevKit.Authorization.Dtos.Users;
using SeldeLia.DevKit.Authorization.Infrastructure;
using SeldeLia.DevKit.Authorization.Services.Account;
using SeldeLia.DevKit.Authorization.Services.Users;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Core.Helpers;

namespace SeldeLia.DevKit.Authorization.Services.Operators;

public interface IOperatorService
{
    Task<Result<GetOperatorDto>> GetOperator(string userId);

    Task<Result<SearchOutputDto<GetUserDto>>> SearchOperators(SearchOperatorsInputDto input);

    Task<Result> RegisterOperator(RegisterOperatorDto input);

    Task<Result> UpdateRoles(string userId, UpdateOperatorRolesDto input);
}

public class OperatorService(AuthorizationDbContext db, IRoleAccessorService roleAccessorService, AccountService accountService) : IOperatorService
{
    /// <summary>
    /// The operator's roles and the union of the permissions those roles grant.
    /// </summary>
    public async Task<Result<GetOperatorDto>> GetOperator(string userId)
    {
        // The Type check stops an ordinary user's id from being read as an operator.
        var user = await db.Users.FirstOrDefaultAsync(u => u.Id == userId && u.Type == UserType.Operator);

        if (user is null)
            return Result<GetOperatorDto>.Failure("The operator was not found.");

        // A role the user still holds but the role list no longer has adds no permissions, yet it
        // still appears in Roles below.
        var roles = (await roleAccessorService.GetRoles()).Where(r => user.Roles.Contains(r.SystemName));

        // Distinct collapses shared grants: if roles A and B both grant X, X is listed once.
        return Result<GetOperatorDto>.Success(new GetOperatorDto
        {
            Roles = user.Roles,
            Permissions = roles.SelectMany(r => r.Permissions).Distinct().ToList()
        });
    }

    /// <summary>
    /// Operators whose name or email contain the term, holding the role when one is chosen.
    /// </summary>
    public async Task<Result<SearchOutputDto<GetUserDto>>> SearchOperators(SearchOperatorsInputDto input)
    {
        var operators = db.Users.Where(u => u.Type == UserType.Operator);

        // A blank or whitespace term adds no condition, so every operator matches.
        if (!string.IsNullOrWhiteSpace(input.Term))
            operators = operators.Where(u => u.Name.Contains(input.Term) || u.Email.Contains(input.Term));

        if (!string.IsNullOrWhiteSpace(input.RoleName))
            operators = operators.Where(u => u.Roles.Contains(input.RoleName));

        return Result<SearchOutputDto<GetUserDto>>.Success(await UserService.Page(operators, input.FromDateTime, input.ToDateTime, input.SortOrder, input.PageNumber, input.RecordsPerPage));
    }

    /// <summary>
    /// A null from Register is reported as an email that is already taken.
    /// </summary>
    public async Task<Result> RegisterOperator(RegisterOperatorDto input) =>
        await accountService.Register(new User { Name = input.Name, Email = input.Email, Type = UserType.Operator }, input.Password) is null
            ? Result.Failure("This email is already registered.")
            : Result.Success("The operator was registered.");

    /// <summary>
    /// Stores exactly the ticked roles that the role list knows.
    /// </summary>
    public async Task<Result> UpdateRoles(string userId, UpdateOperatorRolesDto input)
    {
        var known = (await roleAccessorService.GetRoles()).Select(r => r.SystemName);
        // Unknown names are dropped and repeats removed. For example, [admin, admin, ghost] with
        // only admin known stores [admin]. An empty list clears all roles.
        var roles = input.Roles.Where(known.Contains).Distinct().ToList();

        // Runs in the database without loading the user and returns the number of rows changed, so
        // 0 means no operator has this id.
        var updated = await db.Users.Where(u => u.Id == userId && u.Type == UserType.Operator)
            .ExecuteUpdateAsync(s => s.SetProperty(u => u.Roles, roles));

        return updated == 0
            ? Result.Failure("The operator was not found.")
            : Result.Success("The roles were updated.");
    }
}
