/*
 * Shows one user's account details to callers that pass both authorization requirements, and lets
 * them ban or unban that user. Each time parameters are set, GetUser fetches the user for the
 * route's UserId into the User field, and a failed fetch shows the error and navigates away.
 * BuildRenderTree turns User into six cards (email, mobile, two-factor, ban, creation time, last
 * login), followed by an UpdateUserRoles child that receives UserId and User.Roles. The ban card's
 * button runs ToggleIsBanned. That method asks for confirmation in a modal, flips the flag through
 * AccountService and then reloads User, so every card redraws from fresh data.
 */
using SeldeLia.DevKit.Authorization.Dtos.Users;
using SeldeLia.DevKit.Authorization.Resources;
using SeldeLia.DevKit.Authorization.Services.Account;
using SeldeLia.DevKit.Authorization.Services.Otps;
using SeldeLia.DevKit.Authorization.Services.Roles;
using SeldeLia.DevKit.Authorization.Services.Users;
using SeldeLia.DevKit.Authorization.UI.Pages.Authorization.Users.Components;
using SeldeLia.DevKit.Authorization.UI.Resources;
using SeldeLia.DevKit.Web.Blazor.Server;
using SeldeLia.DevKit.Web.Blazor.Server.Components;
using SeldeLia.DevKit.Web.Blazor.Server.CookieAuthentication;
using SeldeLia.DevKit.Web.Blazor.Server.Extensions;
using SeldeLia.DevKit.Web.Blazor.Server.Resources;
using SeldeLia.DevKit.Web.Blazor.Server.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Core.Resources;

namespace SeldeLia.DevKit.Authorization.UI.Pages.Authorization.Users;

/// <summary>
/// The two Authorize attributes are combined, so a caller must be authenticated and must also
/// satisfy the "AdminRole" policy. Failing either requirement blocks the route.
/// </summary>
[Authorize, Authorize(Policy = "AdminRole")]
[Route("/user/details/{UserId}")]
public class Details : ComponentBase
{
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
    private IRoleService RoleService { get; set; }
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
    /// Bound from the {UserId} route segment and passed unchanged to the user service, the account
    /// service and UpdateUserRoles.
    /// </summary>
    [Parameter]
    public string UserId { get; set; }

    /// <summary>
    /// GetUser replaces this object as a whole on each successful load. The render code reads
    /// User.Account with no null check, so the object held here must carry an Account at every
    /// render. That includes the first render, which Blazor makes while OnParametersSetAsync is
    /// still awaiting the service.
    /// </summary>
    private GetUserDto User = new GetUserDto();

    /// <summary>
    /// Hand-built render tree. Each sequence number is tied to one position in this code and is
    /// never reused, even across the two arms of an if/else. This lets Blazor's diff match elements
    /// between renders when User changes. Renumbering or reusing numbers breaks that matching.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The fragment renders through its own builder, so its sequence number 2 does not clash
        // with the outer numbers.
        RenderFragment titleContent = titleBuilder =>
        {
            titleBuilder.AddContent(2, AuthorizationUILocalizer[AuthorizationUIResource.User_Details_Page_Title]);
        };
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", titleContent);
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");

        // The container stays open until the method's last CloseElement, so the row of cards and
        // the UpdateUserRoles child both sit inside it.
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "container mt-4");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "row");

        // Email card
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "col-md-6 col-12 form-group p-2");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "card mb-3");
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "card-body d-flex align-items-center");
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "flex-grow-1");
        builder.OpenElement(16, "h5");
        builder.AddContent(17, AuthorizationLocalizer[AuthorizationResource.User_Email]);
        builder.CloseElement();
        builder.AddMarkupContent(18, "\r\n                        ");
        builder.OpenElement(19, "p");
        builder.AddAttribute(20, "class", "mb-0");
        builder.AddContent(21, User.Email);
        builder.CloseElement();
        builder.AddMarkupContent(22, "\r\n\r\n                        ");
        builder.OpenElement(23, "small");
        builder.AddAttribute(24, "class", "text-muted");
        // Renders a green confirmed label or a red not-confirmed label. Only the text and the
        // colour class differ between the branches.
        if (User.Account.EmailConfirmed)
        {
            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "class", "text-success");
            builder.AddMarkupContent(27, "<i class=\"bi bi-check-circle\"></i> ");
            builder.AddContent(28, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Confirmed_Label]);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(29, "span");
            builder.AddAttribute(30, "class", "text-danger");
            builder.AddMarkupContent(31, "<i class=\"bi bi-check-circle\"></i> ");
            builder.AddContent(32, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Not_Confirmed]);
            builder.CloseElement();
        }
        // Closes, innermost first, the small, the flex-grow div, the card body, the card and the
        // column opened for this card. The mobile and two-factor cards use the same five-level
        // nesting.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(33, "\r\n\r\n        ");

        // Mobile card
        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "col-md-6 col-12 form-group p-2");
        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "card mb-3");
        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "class", "card-body d-flex align-items-center");
        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "flex-grow-1");
        builder.OpenElement(42, "h5");
        builder.AddContent(43, AuthorizationLocalizer[AuthorizationResource.User_Mobile]);
        builder.CloseElement();
        // A mobile number that is null, empty or only whitespace counts as missing, and a
        // localized placeholder is shown instead of the value.
        if (!StringExtensions.IsNullOrEmptyOrWhiteSpace(User.Mobile))
        {
            builder.OpenElement(44, "p");
            builder.AddAttribute(45, "class", "mb-0");
            builder.AddContent(46, User.Mobile);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(47, "p");
            builder.AddAttribute(48, "class", "mb-0");
            builder.AddContent(49, AuthorizationUILocalizer[AuthorizationUIResource.User_Has_No_Mobile]);
            builder.CloseElement();
        }
        builder.OpenElement(50, "small");
        builder.AddAttribute(51, "class", "text-muted");
        // Mobile confirmation is read from Account and shown even when no mobile number is
        // present.
        if (User.Account.MobileConfirmed)
        {
            builder.OpenElement(52, "span");
            builder.AddAttribute(53, "class", "text-success");
            builder.AddMarkupContent(54, "<i class=\"bi bi-check-circle\"></i> ");
            builder.AddContent(55, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Confirmed_Label]);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(56, "span");
            builder.AddAttribute(57, "class", "text-danger");
            builder.AddMarkupContent(58, "<i class=\"bi bi-check-circle\"></i> ");
            builder.AddContent(59, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Not_Confirmed]);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(60, "\r\n\r\n        ");

        // Two-factor card
        builder.OpenElement(61, "div");
        builder.AddAttribute(62, "class", "col-md-6 col-12 form-group p-2");
        builder.OpenElement(63, "div");
        builder.AddAttribute(64, "class", "card mb-3");
        builder.OpenElement(65, "div");
        builder.AddAttribute(66, "class", "card-body d-flex align-items-center");
        builder.OpenElement(67, "div");
        builder.AddAttribute(68, "class", "flex-grow-1");
        builder.OpenElement(69, "h5");
        builder.AddContent(70, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Two_Factor_Label]);
        builder.CloseElement();
        builder.AddMarkupContent(71, "\r\n                        ");
        builder.OpenElement(72, "small");
        builder.AddAttribute(73, "class", "text-muted");
        // Enabled shows in green and not enabled in red, matching the confirmation cards.
        if (User.Account.TwoFactorEnabled)
        {
            builder.OpenElement(74, "span");
            builder.AddAttribute(75, "class", "text-success");
            builder.AddMarkupContent(76, "<i class=\"bi bi-check-circle\"></i> ");
            builder.AddContent(77, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Enabled_Label]);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(78, "span");
            builder.AddAttribute(79, "class", "text-danger");
            builder.AddMarkupContent(80, "<i class=\"bi bi-check-circle\"></i> ");
            builder.AddContent(81, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Not_Enabled_Label]);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(82, "\r\n        ");

        // Ban card
        builder.OpenElement(83, "div");
        builder.AddAttribute(84, "class", "col-md-6 col-12 form-group p-2");
        builder.OpenElement(85, "div");
        builder.AddAttribute(86, "class", "card mb-3");
        builder.OpenElement(87, "div");
        builder.AddAttribute(88, "class", "card-body d-flex align-items-center");
        builder.OpenElement(89, "div");
        builder.AddAttribute(90, "class", "flex-grow-1");
        builder.OpenElement(91, "h5");
        builder.AddContent(92, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Ban_Label]);
        builder.CloseElement();
        builder.AddMarkupContent(93, "\r\n                        ");
        builder.OpenElement(94, "small");
        builder.AddAttribute(95, "class", "text-muted");
        // The colours are reversed compared with the other cards: banned shows in red and not
        // banned in green.
        if (User.Account.IsBanned)
        {
            builder.OpenElement(96, "span");
            builder.AddAttribute(97, "class", "text-danger");
            builder.AddMarkupContent(98, "<i class=\"bi bi-check-circle\"></i> ");
            builder.AddContent(99, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Is_Banned_Label]);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(100, "span");
            builder.AddAttribute(101, "class", "text-success");
            builder.AddMarkupContent(102, "<i class=\"bi bi-check-circle\"></i> ");
            builder.AddContent(103, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Is_Unbanned_Label]);
            builder.CloseElement();
        }
        // Only the small and the flex-grow div close here. The card body stays open, so the action
        // button below sits beside the status in the same flex row.
        builder.CloseElement();
        builder.CloseElement();
        // Both branches wire the same ToggleIsBanned handler, and the state only picks the style
        // and the label. A banned user gets an unban button and an unbanned user gets a ban
        // button. The EventCallback uses this component as receiver, so Blazor re-renders it after
        // the handler's task finishes.
        if (User.Account.IsBanned)
        {
            builder.OpenElement(104, "a");
            builder.AddAttribute(105, "class", "btn btn-outline-success btn-sm");
            builder.AddAttribute(106, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleIsBanned));
            builder.AddMarkupContent(107, "<i class=\"bi bi-exclamation-circle\"></i> ");
            builder.AddContent(108, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Unban_Label]);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(109, "a");
            builder.AddAttribute(110, "class", "btn btn-outline-danger btn-sm");
            builder.AddAttribute(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleIsBanned));
            builder.AddMarkupContent(112, "<i class=\"bi bi-exclamation-circle\"></i> ");
            builder.AddContent(113, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Ban_User_Label]);
            builder.CloseElement();
        }
        // Closes the card body, the card and the column that were left open above.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(114, "\r\n        ");

        // Creation time card
        builder.OpenElement(115, "div");
        builder.AddAttribute(116, "class", "col-md-6 col-12 form-group p-2");
        builder.OpenElement(117, "div");
        builder.AddAttribute(118, "class", "card mb-3");
        builder.OpenElement(119, "div");
        builder.AddAttribute(120, "class", "card-body d-flex align-items-center");
        builder.OpenElement(121, "div");
        builder.AddAttribute(122, "class", "flex-grow-1");
        builder.OpenElement(123, "h5");
        builder.AddContent(124, CoreLocalizer[CoreResource.CreatedOn]);
        builder.CloseElement();
        builder.AddMarkupContent(125, "\r\n                        ");
        builder.OpenElement(126, "small");
        builder.AddAttribute(127, "class", "text-muted");
        builder.OpenElement(128, "span");
        builder.AddAttribute(129, "class", "text-success");
        builder.AddMarkupContent(130, "<i class=\"bi bi-calendar2-check\"></i> ");
        // Shows the FullDateLongTime form of CreationTime. This value is rendered without any null
        // check or fallback branch.
        builder.AddContent(131, User.CreationTime.FullDateLongTime);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(132, "\r\n\r\n        ");

        // Last login card
        builder.OpenElement(133, "div");
        builder.AddAttribute(134, "class", "col-md-6 col-12 form-group p-2");
        builder.OpenElement(135, "div");
        builder.AddAttribute(136, "class", "card mb-3");
        builder.OpenElement(137, "div");
        builder.AddAttribute(138, "class", "card-body d-flex align-items-center");
        builder.OpenElement(139, "div");
        builder.AddAttribute(140, "class", "flex-grow-1");
        builder.OpenElement(141, "h5");
        builder.AddContent(142, AuthorizationUILocalizer[AuthorizationUIResource.User_Last_Login_Time]);
        builder.CloseElement();
        builder.AddMarkupContent(143, "\r\n                        ");
        builder.OpenElement(144, "small");
        builder.AddAttribute(145, "class", "text-muted");
        // A null LastLoginTime takes the red branch with localized text. Otherwise the
        // FullDateLongTime form of the time is shown.
        if (User.Account.LastLoginTime != null)
        {
            builder.OpenElement(146, "span");
            builder.AddAttribute(147, "class", "text-success");
            builder.AddMarkupContent(148, "<i class=\"bi bi-calendar2-check\"></i> ");
            builder.AddContent(149, User.Account.LastLoginTime.FullDateLongTime);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(150, "span");
            builder.AddAttribute(151, "class", "text-danger");
            builder.AddMarkupContent(152, "<i class=\"bi bi-calendar2-check\"></i> ");
            builder.AddContent(153, AuthorizationUILocalizer[AuthorizationUIResource.User_No_Last_Login_Time]);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        // The sixth close ends the row, so UpdateUserRoles renders below the cards but still
        // inside the container.
        builder.CloseElement();
        builder.AddMarkupContent(154, "\r\n\r\n    ");

        // Receives User.Roles from the latest load. After GetUser replaces User, the next render
        // passes the new list to this child.
        builder.OpenComponent<UpdateUserRoles>(155);
        builder.AddComponentParameter(156, "UserId", UserId);
        builder.AddComponentParameter(157, "UserRoles", User.Roles);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// This runs whenever the parameters are set, so the user is reloaded too when navigation
    /// only changes UserId and the instance is reused.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        await GetUser();
    }

    /// <summary>
    /// Fetches the user by UserId. On success User is replaced. On failure the error result is
    /// passed to ShowErrorToast and User keeps whatever it held before.
    /// </summary>
    private async Task GetUser()
    {
        var result = await UserService.GetUserById(UserId);
        if (result.IsSuccess)
            User = result.Value;
        else
        {
            result.ShowErrorToast(ToastService);
            // The relative path is resolved against the app's base URI. The two false arguments
            // request in-app navigation without a full page load, and the navigation adds a
            // history entry rather than replacing the current one.
            NavigationManager.NavigateTo("non-existent-page", false, false);
        }
    }

    /// <summary>
    /// The confirmation text depends on the current state. If User.Account.IsBanned is true, the
    /// unban text is used and the service call sends false. If it is false, the ban text is used
    /// and the call sends true.
    /// </summary>
    private async Task ToggleIsBanned()
    {
        string confirmationMessage = AuthorizationUILocalizer[AuthorizationUIResource.Ban_User_Confirmation];
        if (User.Account.IsBanned)
            confirmationMessage = AuthorizationUILocalizer[AuthorizationUIResource.Unban_User_Confirmation];

        // Blazored.Modal passes each entry to the dialog component as the parameter with the same
        // name, so the "Message" key must match ConfirmDialog's parameter.
        var parameters = new ModalParameters();
        parameters.Add("Message", confirmationMessage);

        // Shows ConfirmDialog with a localized title and the chosen message. The CSS classes only
        // set the modal's width.
        var modal = ModalService.Show<ConfirmDialog>(
            BlazorServerLocalizer[SeldeLia.DevKit.Web.Blazor.Server.Resources.BlazorServerResource.Confirm_Dialog_Title],
            parameters,
            new ModalOptions()
            {
                Class = "blazored-modal width-xs-90 width-md-50",
            }
        );

        // Waits until the dialog closes. A cancelled dialog returns before any service call, so
        // the ban state is not touched.
        var modalResult = await modal.Result;
        if (modalResult.Cancelled)
            return;

        // Sends the negation of the state held in User, so the flag flips relative to what this
        // page last loaded. On success User is reloaded rather than patched locally, so the cards
        // show the stored state. On failure User stays unchanged and the error is passed to
        // ShowErrorToast.
        var result = await AccountService.SetUserIsBanned(UserId, !User.Account.IsBanned);
        if (result.IsSuccess)
            await GetUser();
        else
            result.ShowErrorToast(ToastService);
    }
}
