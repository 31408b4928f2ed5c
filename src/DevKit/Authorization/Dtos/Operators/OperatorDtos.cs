/*
 * Shapes the operator service reads and returns: an operator's roles and permissions, the search
 * filter with its paging, the role list to store, and a new operator's sign-up fields.
 */
using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Core.Helpers;

namespace SeldeLia.DevKit.Authorization.Dtos.Operators;

/// <summary>
/// An operator's roles and the union of their permissions.
/// </summary>
public class GetOperatorDto
{
    public List<string> Roles { get; set; } = [];

    public List<string> Permissions { get; set; } = [];
}

public class SearchOperatorsInputDto
{
    public string Term { get; set; }

    public string RoleName { get; set; }

    public DateTime? FromDateTime { get; set; }

    public DateTime? ToDateTime { get; set; }

    public SortOrder SortOrder { get; set; }

    /// <summary>
    /// Paging counts from page 1, and a search built with new asks for the first ten records.
    /// </summary>
    public int PageNumber { get; set; } = 1;

    public int RecordsPerPage { get; set; } = 10;
}

public class UpdateOperatorRolesDto
{
    public List<string> Roles { get; set; } = [];
}

public class RegisterOperatorDto
{
    [Required, EmailAddress]
    public string Email { get; set; }

    [Required]
    public string Name { get; set; }

    [Required, MinLength(6)]
    public string Password { get; set; }
}
