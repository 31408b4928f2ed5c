/*
 * Holds resource keys for dialog, loading and empty-list texts. nameof makes each value the
 * constant's own name, which must match the resource file entry.
 */
namespace SeldeLia.DevKit.Web.Blazor.Server.Resources;

/// <summary>
/// The keys of BlazorServerResource.resx, the texts the screens show.
/// </summary>
public class BlazorServerResource
{
    public const string Confirm_Dialog_Cancel_Btn = nameof(Confirm_Dialog_Cancel_Btn);
    public const string Confirm_Dialog_Confirm_Btn = nameof(Confirm_Dialog_Confirm_Btn);
    public const string Confirm_Dialog_Title = nameof(Confirm_Dialog_Title);
    public const string Information_Dialog_Title = nameof(Information_Dialog_Title);
    public const string Loading = nameof(Loading);
    public const string No_Items = nameof(No_Items);
}
