using System.ComponentModel.DataAnnotations;

namespace SeldeLia.DevKit.Core.Helpers;

/// <summary>
/// Order of search results by their creation time.
/// </summary>
public enum SortOrder
{
    [Display(Name = "Newest first")]
    Descending,

    [Display(Name = "Oldest first")]
    Ascending
}
