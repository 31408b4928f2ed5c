namespace SeldeLia.DevKit.Contracts.Dtos;

/// <summary>
/// One page of search results and the count of all results.
/// </summary>
public class SearchOutputDto<T>
{
    public IEnumerable<T> Items { get; set; } = [];

    public int TotalRecords { get; set; }
}

/// <summary>
/// A role from settings, with the permissions it grants.
/// </summary>
public class GetRoleContractDto
{
    public string Id { get; set; }

    public string SystemName { get; set; }

    public string DisplayName { get; set; }

    public List<string> Permissions { get; set; } = [];
}

/// <summary>
/// The id of what a service call created.
/// </summary>
public class CreatedEntityDto
{
    public string EntityId { get; set; }
}
