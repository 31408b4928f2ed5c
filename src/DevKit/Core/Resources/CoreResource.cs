/*
 * Holds resource keys for the shared texts. Each value equals its own name through nameof, so a
 * constant and its resource file entry must be renamed together.
 */
namespace SeldeLia.DevKit.Core.Resources;

/// <summary>
/// The keys of CoreResource.resx, the texts the screens show.
/// </summary>
public class CoreResource
{
    public const string Activity_Logs = nameof(Activity_Logs);
    public const string Changes_History = nameof(Changes_History);
    public const string CreatedOn = nameof(CreatedOn);
    public const string Credits = nameof(Credits);
    public const string EntityId = nameof(EntityId);
    public const string From_Date = nameof(From_Date);
    public const string Search = nameof(Search);
    public const string SortOrder = nameof(SortOrder);
    public const string To_Date = nameof(To_Date);
    public const string Update = nameof(Update);
}
