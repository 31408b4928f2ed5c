using Microsoft.Extensions.Configuration;
using SeldeLia.DevKit.Contracts.Dtos;

namespace SeldeLia.DevKit.Contracts.Services;

public interface IRoleAccessorService
{
    Task<IEnumerable<GetRoleContractDto>> GetRoles();
}

/// <summary>
/// The roles are those of the "Roles" section of the settings.
/// </summary>
public class RoleAccessorService(IConfiguration configuration) : IRoleAccessorService
{
    public Task<IEnumerable<GetRoleContractDto>> GetRoles() =>
        Task.FromResult<IEnumerable<GetRoleContractDto>>(configuration.GetSection("Roles").Get<List<GetRoleContractDto>>() ?? []);
}
