/*
 * Loads one user by the UserId parameter and draws that user's details as a grid of Bootstrap
 * cards, built by hand in BuildRenderTree instead of Razor markup. OnParametersSetAsync calls
 * GetUser, which fills the shared User field or, on failure, shows an error toast and navigates
 * away. BuildRenderTree reads only User. It pairs each OpenCard with a CloseElements call and
 * spaces sequence numbers so that no two helper ranges overlap. The ban card's button runs
 * ToggleIsBanned, which asks for confirmation in a modal, flips the account's banned flag through
 * AccountService and reloads the user so the cards redraw from stored state.
 */
using System.Threading.Tasks;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using SeldeLia.DevKit.Authorization.Domain.Users;
using SeldeLia.DevKit.Authorization.Dtos.Users;
using SeldeLia.DevKit.Authorization.Resources;
using SeldeLia.DevKit.Authorization.Services.Account;
using SeldeLia.DevKit.Authorization.Services.Operators;
using SeldeLia.DevKit.Authorization.Services.Otps;
using SeldeLia.DevKit.Authorization.Services.Users;
using SeldeLia.DevKit.Authorization.UI.Resources;
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Web.Blazor.Server.Components;
using SeldeLia.DevKit.Web.Blazor.Server.CookieAuthentication;
using SeldeLia.DevKit.Web.Blazor.Server.Extensions;
using SeldeLia.DevKit.Web.Blazor.Server.Resources;
using SeldeLia.DevKit.Web.Blazor.Server.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace SeldeLia.DevKit.Authorization.UI.Pages.Users.Components;

public class UserDetails : ComponentBase
{
    #region Inject Properties

    [Inject]
    private MessageService MessageService { get; set; }

    [Inject]
    private NavigationManager NavigationManager { get; set; }

    [Inject]
    private IStringLocalizer<CoreResource> CoreLocalizer { get; set; }

    [Inject]
    private IStringLocalizer<BlazorServerResource> BlazorServerLocalizer { get; set; }

    [Inject]
    private IStringLocalizer<AuthorizationResource> AuthorizationLocalizer { get; set; }

    [Inject]
    private IStringLocalizer<AuthorizationUIResource> AuthorizationUILocalizer { get; set; }

    [Inject]
    private IOperatorService OperatorService { get; set; }

    [Inject]
    private IAccountService AccountService { get; set; }

    [Inject]
    private IOtpService OtpService { get; set; }

    [Inject]
    private IUserService UserService { get; set; }

    [Inject]
    private IModalService ModalService { get; set; }

    [Inject]
    private IToastService ToastService { get; set; }

    [Inject]
    private ICookieAuthenticationService CookieAuthenticationService { get; set; }

    /// <summary>
    /// Passed unchanged to GetUserById and SetUserIsBanned; any new value triggers a reload through
    /// OnParametersSetAsync.
    /// </summary>
    [Parameter]
    public string UserId { get; set; }

    #endregion

    #region Idle Properties

    /// <summary>
    /// Starts as an empty instance rather than null because Blazor can render once while the
    /// awaited load in OnParametersSetAsync is still pending, before GetUser replaces it.
    /// </summary>
    private GetUserDto User = new GetUserDto();

    #endregion

    #region Actions

    /// <summary>
    /// Runs on the first parameter set and on every later one, so giving the same component a
    /// different UserId reloads the shown user.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        await GetUser();
    }

    private async Task GetUser()
    {
        var result = await UserService.GetUserById(UserId);

        if (result.IsSuccess)
        {
            User = result.Value;
        }
        else
        {
            // On failure the error is reported through the toast service, and the component then
            // navigates to a different relative path so no empty or stale details stay on screen.
            result.ShowErrorToast(ToastService);
            NavigationManager.NavigateTo("non-existent-page");
        }
    }

    private async Task ToggleIsBanned()
    {
        var parameters = new ModalParameters();
        // The message and the value sent below both follow the current User.Account.IsBanned: a
        // banned user gets the unban question and is sent false, an unbanned one gets the ban
        // question and true.
        var message    = AuthorizationUILocalizer[AuthorizationUIResource.Ban_User_Confirmation];

        if (User.Account.IsBanned)
        {
            message = AuthorizationUILocalizer[AuthorizationUIResource.Unban_User_Confirmation];
        }

        parameters.Add("Message", (string)message);

        // Show returns a modal reference; awaiting its Result waits until the dialog is closed,
        // either confirmed or cancelled.
        var confirmDialogResult = await ModalService.Show<ConfirmDialog>(BlazorServerLocalizer[BlazorServerResource.Confirm_Dialog_Title], parameters, new ModalOptions
                                                                                                                                                       {
                                                                                                                                                           Class = "blazored-modal width-xs-90 width-md-50"
                                                                                                                                                       }).Result;

        // A cancelled dialog sends nothing and leaves User untouched.
        if (confirmDialogResult.Cancelled) return;

        // Sends the opposite of the cached flag without reading it again, so this relies on User
        // being up to date with the last load.
        var result = await AccountService.SetUserIsBanned(UserId, !User.Account.IsBanned);

        if (result.IsSuccess)
        {
            // Reloading instead of flipping the local flag makes the status text, button and next
            // confirmation message follow what the service actually stored.
            await GetUser();
        }
        else
        {
            result.ShowErrorToast(ToastService);
        }
    }

    #endregion

    #region Render

    /// <summary>
    /// Each helper reserves a fixed run of sequence numbers: OpenCard eight, AddTitle two,
    /// AddParagraph three, AddStatus four and AddLink seven. For the name card, OpenCard(2) uses 2
    /// to 9, AddTitle(10) uses 10 and 11, and AddParagraph(12) uses 12 to 14, so the next card
    /// starts at 15. Blazor matches frames by these numbers when diffing, so each call site needs
    /// its own constant, non-colliding range.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row");

        OpenCard(builder, 2);
        AddTitle(builder, 10, AuthorizationLocalizer[AuthorizationResource.Name]);
        AddParagraph(builder, 12, "mb-0", User.Name);
        // Four closes match the four divs OpenCard left open; the title and paragraph helpers
        // already closed their own elements.
        CloseElements(builder, 4);

        OpenCard(builder, 15);
        AddTitle(builder, 23, CoreLocalizer[CoreResource.EntityId]);
        AddParagraph(builder, 25, "mb-0", User.Id);
        CloseElements(builder, 4);

        // The orders and subscription cards appear only for UserType.User. Other users skip their
        // sequence numbers, which is allowed because gaps in sequence numbers do not matter.
        if (User.Type == UserType.User)
        {
            OpenCard(builder, 28);
            AddTitle(builder, 36, AuthorizationLocalizer[AuthorizationResource.PaidOrdersCount]);
            builder.OpenElement(38, "p");
            builder.AddAttribute(39, "class", "mb-0");
            builder.OpenElement(40, "span");
            builder.AddAttribute(41, "class", "badge text-bg-success");
            // The count, a space and the localized unit are three separate text frames inside one
            // badge span.
            builder.AddContent(42, User.OrdersCount);
            builder.AddContent(43, " ");
            builder.AddContent(44, AuthorizationUILocalizer[AuthorizationUIResource.Order_Items]);
            builder.CloseElement();
            builder.CloseElement();
            AddLink(builder, 45, "/payment/orders/user/" + User.Id, AuthorizationUILocalizer[AuthorizationUIResource.All_User_Orders_Link]);
            CloseElements(builder, 4);

            OpenCard(builder, 52);
            AddTitle(builder, 60, AuthorizationLocalizer[AuthorizationResource.SubscriptionState]);
            builder.OpenElement(62, "p");
            builder.AddAttribute(63, "class", "mb-0");
            // The two branches use separate sequence ranges, 64 to 66 and 67 to 69, so a change in
            // subscription state swaps the badge frames instead of editing them in place.
            if (User.HasAnyActiveSubscription)
            {
                builder.OpenElement(64, "span");
                builder.AddAttribute(65, "class", "badge text-bg-success");
                builder.AddContent(66, AuthorizationLocalizer[AuthorizationResource.ActiveSubscription]);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(67, "span");
                builder.AddAttribute(68, "class", "badge text-bg-danger");
                builder.AddContent(69, AuthorizationLocalizer[AuthorizationResource.NoSubscription]);
                builder.CloseElement();
            }
            builder.CloseElement();
            AddLink(builder, 70, "/subscriptions/user/" + User.Id, AuthorizationUILocalizer[AuthorizationUIResource.All_User_Subscriptions_Link]);
            CloseElements(builder, 4);
        }

        OpenCard(builder, 77);
        AddTitle(builder, 85, AuthorizationLocalizer[AuthorizationResource.User_Email]);
        AddParagraph(builder, 87, "mb-0", User.Email);
        // The small element holds the confirmation status under the email paragraph, inside the
        // same flex-grow-1 div.
        builder.OpenElement(90, "small");
        if (User.Account.EmailConfirmed)
            AddStatus(builder, 91, "text-success", "bi-check-circle", AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Confirmed_Label]);
        else
            AddStatus(builder, 95, "text-danger f-sm", "bi-check-circle", AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Not_Confirmed]);
        builder.CloseElement();
        CloseElements(builder, 4);

        OpenCard(builder, 99);
        AddTitle(builder, 107, AuthorizationLocalizer[AuthorizationResource.User_Mobile]);
        // A null, empty or whitespace-only mobile number counts as missing and shows a muted
        // placeholder line instead.
        if (!StringExtensions.IsNullOrEmptyOrWhiteSpace(User.Mobile))
            AddParagraph(builder, 109, "mb-0", User.Mobile);
        else
            AddParagraph(builder, 112, "text-muted mb-0", AuthorizationUILocalizer[AuthorizationUIResource.User_Has_No_Mobile]);
        builder.OpenElement(115, "small");
        if (User.Account.MobileConfirmed)
            AddStatus(builder, 116, "text-success", "bi-check-circle", AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Confirmed_Label]);
        else
            AddStatus(builder, 120, "text-danger f-sm", "bi-check-circle", AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Not_Confirmed]);
        builder.CloseElement();
        CloseElements(builder, 4);

        OpenCard(builder, 124);
        AddTitle(builder, 132, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Two_Factor_Label]);
        builder.OpenElement(134, "small");
        if (User.Account.TwoFactorEnabled)
            AddStatus(builder, 135, "text-success", "bi-check-circle", AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Enabled_Label]);
        else
            AddStatus(builder, 139, "text-danger f-sm", "bi-check-circle", AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Not_Enabled_Label]);
        builder.CloseElement();
        CloseElements(builder, 4);

        OpenCard(builder, 143);
        AddTitle(builder, 151, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Ban_Label]);
        builder.OpenElement(153, "small");
        if (User.Account.IsBanned)
            AddStatus(builder, 154, "text-danger f-sm", "bi-check-circle", AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Is_Banned_Label]);
        else
            AddStatus(builder, 158, "text-success", "bi-check-circle", AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Is_Unbanned_Label]);
        builder.CloseElement();
        // This extra close ends the flex-grow-1 div early, so the ban button below lands directly
        // in the d-flex card body beside the text. That is why only three elements remain to be
        // closed afterwards instead of four.
        builder.CloseElement();
        // Button text and colour mirror the status above: a banned account is offered unban in
        // green, otherwise ban in red, and both buttons run the same toggle.
        if (User.Account.IsBanned)
            AddBanButton(builder, 162, "btn f-sm btn-outline-success btn-sm", AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Unban_Label]);
        else
            AddBanButton(builder, 167, "btn f-sm btn-outline-danger btn-sm", AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Ban_User_Label]);
        CloseElements(builder, 3);

        OpenCard(builder, 172);
        AddTitle(builder, 180, CoreLocalizer[CoreResource.CreatedOn]);
        builder.OpenElement(182, "small");
        AddStatus(builder, 183, "text-success", "bi-calendar2-check", User.CreationTime.FullDateLongTime);
        builder.CloseElement();
        CloseElements(builder, 4);

        OpenCard(builder, 187);
        AddTitle(builder, 195, AuthorizationUILocalizer[AuthorizationUIResource.User_Last_Login_Time]);
        builder.OpenElement(197, "small");
        // A null last login time shows a localized no-login message instead of a date.
        if (User.Account.LastLoginTime != null)
            AddStatus(builder, 198, "text-success", "bi-calendar2-check", User.Account.LastLoginTime.FullDateLongTime);
        else
            AddStatus(builder, 202, "text-danger f-sm", "bi-calendar2-check", AuthorizationUILocalizer[AuthorizationUIResource.User_No_Last_Login_Time]);
        builder.CloseElement();
        CloseElements(builder, 4);

        builder.CloseElement();
    }

    /// <summary>
    /// Leaves four divs open: column, card, card body and flex-grow-1. Callers add content and then
    /// close them with CloseElements(builder, 4), or with three after closing the innermost one
    /// themselves.
    /// </summary>
    private static void OpenCard(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", "col-md-6 col-12 form-group p-2");
        builder.OpenElement(sequence + 2, "div");
        builder.AddAttribute(sequence + 3, "class", "card mb-1");
        builder.OpenElement(sequence + 4, "div");
        builder.AddAttribute(sequence + 5, "class", "card-body d-flex align-items-center");
        builder.OpenElement(sequence + 6, "div");
        builder.AddAttribute(sequence + 7, "class", "flex-grow-1");
    }

    private static void CloseElements(RenderTreeBuilder builder, int count)
    {
        for (var i = 0; i < count; i++)
            builder.CloseElement();
    }

    private static void AddTitle(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenElement(sequence, "h5");
        builder.AddContent(sequence + 1, text);
        builder.CloseElement();
    }

    private static void AddParagraph(RenderTreeBuilder builder, int sequence, string cssClass, object content)
    {
        builder.OpenElement(sequence, "p");
        builder.AddAttribute(sequence + 1, "class", cssClass);
        builder.AddContent(sequence + 2, content);
        builder.CloseElement();
    }

    private static void AddStatus(RenderTreeBuilder builder, int sequence, string cssClass, string icon, string text)
    {
        builder.OpenElement(sequence, "span");
        builder.AddAttribute(sequence + 1, "class", cssClass);
        // Only the icon class goes into raw markup; the caption goes through AddContent, which
        // HTML-encodes it.
        builder.AddMarkupContent(sequence + 2, $"<i class=\"bi {icon}\"></i> ");
        builder.AddContent(sequence + 3, text);
        builder.CloseElement();
    }

    private static void AddLink(RenderTreeBuilder builder, int sequence, string href, string text)
    {
        // Emits a line break, then a small block with an arrow icon and an anchor. Both elements
        // opened here are also closed here, so callers have nothing extra to close.
        builder.AddMarkupContent(sequence, "<br>");
        builder.OpenElement(sequence + 1, "small");
        builder.AddMarkupContent(sequence + 2, "<span class=\"text-primary\"><i class=\"bi bi-box-arrow-right\"></i></span> ");
        builder.OpenElement(sequence + 3, "a");
        builder.AddAttribute(sequence + 4, "class", "text-decoration-none");
        builder.AddAttribute(sequence + 5, "href", href);
        builder.AddContent(sequence + 6, text);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Not static because the onclick callback is created with this component as its receiver,
    /// which makes Blazor re-render the component after ToggleIsBanned finishes.
    /// </summary>
    private void AddBanButton(RenderTreeBuilder builder, int sequence, string cssClass, string text)
    {
        builder.OpenElement(sequence, "a");
        builder.AddAttribute(sequence + 1, "class", cssClass);
        builder.AddAttribute(sequence + 2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleIsBanned));
        builder.AddMarkupContent(sequence + 3, "<i class=\"bi bi-exclamation-circle\"></i> ");
        builder.AddContent(sequence + 4, text);
        builder.CloseElement();
    }

    #endregion
}
