/*
 * Loads one role by RoleId, shows its name in an editable modal form and saves the change.
 * OnInitializedAsync fills the Role DTO from the role service. The EditForm, text box and
 * validator all bind to that DTO, and a valid submit sends it with RoleId through
 * HandleUpdateRole. The submit and cancel paths rely on the cascaded Blazored modal instance, and
 * a third link goes to a change-history page for the same RoleId. RoleId must be set before
 * initialization, because both the load and the save use it.
 */
using System.Linq.Expressions;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using SeldeLia.DevKit.Authorization.Dtos.Roles;
using SeldeLia.DevKit.Authorization.Resources;
using SeldeLia.DevKit.Authorization.Services.Account;
using SeldeLia.DevKit.Authorization.Services.Otps;
using SeldeLia.DevKit.Authorization.Services.Roles;
using SeldeLia.DevKit.Authorization.Services.Users;
using SeldeLia.DevKit.Authorization.UI.Helpers;
using SeldeLia.DevKit.Authorization.UI.Resources;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Web.Blazor.Server.CookieAuthentication;
using SeldeLia.DevKit.Web.Blazor.Server.Extensions;
using SeldeLia.DevKit.Web.Blazor.Server.Resources;
using SeldeLia.DevKit.Web.Blazor.Server.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace SeldeLia.DevKit.Authorization.UI.Pages.Authorization.Roles.Components;

[Authorize]
public class UpdateRole : ComponentBase
{
    // Inject
    [Inject] MessageService MessageService { get; set; } = null!;
    [Inject] NavigationManager NavigationManager { get; set; } = null!;
    [Inject] IStringLocalizer<CoreResource> CoreLocalizer { get; set; } = null!;
    [Inject] IStringLocalizer<BlazorServerResource> BlazorServerLocalizer { get; set; } = null!;
    [Inject] IStringLocalizer<AuthorizationResource> AuthorizationLocalizer { get; set; } = null!;
    [Inject] IStringLocalizer<AuthorizationUIResource> AuthorizationUILocalizer { get; set; } = null!;
    [Inject] IRoleService RoleService { get; set; } = null!;
    [Inject] IAccountService AccountService { get; set; } = null!;
    [Inject] IOtpService OtpService { get; set; } = null!;
    [Inject] IUserService UserService { get; set; } = null!;
    [Inject] IModalService ModalService { get; set; } = null!;
    [Inject] IToastService ToastService { get; set; } = null!;
    [Inject] ICookieAuthenticationService CookieAuthenticationService { get; set; } = null!;
    /// <summary>
    /// Arrives from the modal parameters under the key RoleId, which the roles table sets when a
    /// row is clicked.
    /// </summary>
    [Parameter] public string RoleId { get; set; } = null!;
    [CascadingParameter] BlazoredModalInstance ModalInstance { get; set; } = null!;


    /// <summary>
    /// Starts as an empty DTO so the first render, which can happen before GetRole finishes, has a
    /// non-null model to bind. GetRole later replaces the instance.
    /// </summary>
    private UpdateRoleDto Role = new();


    /// <summary>
    /// If this await yields, Blazor renders once before it completes and again after, so the form
    /// briefly shows an empty name.
    /// </summary>
    protected override async Task OnInitializedAsync()
        => await GetRole();


    private async Task GetRole()
    {
        var result = await RoleService.GetRole(RoleId);

        // On failure the error is shown as a toast and Role keeps its empty instance. The form
        // stays editable but starts blank.
        if (!result.IsSuccess)
        {
            result.ShowErrorToast(ToastService);
            return;
        }

        // Assigning a new instance, rather than changing the old one, changes the EditForm's Model
        // reference. That makes EditForm build a fresh EditContext for the loaded values. Only
        // Name is copied from the fetched role.
        Role = new()
        {
            Name = result.Value.Name,
        };
    }


    /// <summary>
    /// Runs only after validation passes. The UpdateRole result goes through ShowToast, then
    /// PublishMessage with the ROLE_UPDATED key, then CloseModal, each step taking the previous
    /// call's return.
    /// </summary>
    private async Task HandleUpdateRole()
        => (await RoleService
            .UpdateRole(RoleId, Role))
            .ShowToast(ToastService)
            .PublishMessage(message: MessageService, resourceName: AuthorizationMessageKeys.ROLE_UPDATED)
            .CloseModal(ModalInstance);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EditForm>(0);
        builder.AddAttribute(1, "Model", Role);
        builder.AddAttribute(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleUpdateRole));
        builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
        {
            formBuilder.OpenComponent<DataAnnotationsValidator>(4);
            formBuilder.CloseComponent();
            formBuilder.AddMarkupContent(5, "\r\n\r\n    ");

            formBuilder.OpenElement(6, "div");
            formBuilder.AddAttribute(7, "class", "form-group p-2");
            formBuilder.OpenComponent<InputText>(8);
            formBuilder.AddAttribute(9, "placeholder", AuthorizationLocalizer[AuthorizationResource.Role_Name]);
            formBuilder.AddAttribute(10, "class", "form-control");
            formBuilder.AddAttribute(11, "Value", Role.Name);
            formBuilder.AddAttribute(12, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => Role.Name = value));
            // InputText requires this to identify the edited field. It links Role.Name to the
            // EditContext, so the ValidationMessage below, which uses the same expression, shows
            // that field's errors.
            formBuilder.AddAttribute(13, "ValueExpression", (Expression<Func<string>>)(() => Role.Name));
            formBuilder.CloseComponent();
            formBuilder.AddMarkupContent(14, "\r\n        ");
            formBuilder.OpenComponent<ValidationMessage<string>>(15);
            formBuilder.AddAttribute(16, "For", (Expression<Func<string>>)(() => Role.Name));
            formBuilder.AddAttribute(17, "class", "text-danger");
            formBuilder.CloseComponent();
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(18, "\r\n\r\n    ");

            formBuilder.OpenElement(19, "div");
            formBuilder.AddAttribute(20, "class", "form-group p-2");
            formBuilder.OpenElement(21, "button");
            formBuilder.AddAttribute(22, "type", "submit");
            formBuilder.AddAttribute(23, "class", "btn btn-success mr-1");
            formBuilder.AddContent(24, CoreLocalizer[CoreResource.Update].Value);
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(25, "\r\n        ");
            formBuilder.OpenElement(26, "a");
            // Cancels the modal without validating or submitting, so Role's edits are not sent.
            formBuilder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ModalInstance.CancelAsync()));
            formBuilder.AddAttribute(28, "class", "btn btn-warning text-dark mr-1");
            formBuilder.AddContent(29, CoreLocalizer[CoreResource.Cancel].Value);
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(30, "\r\n        ");
            formBuilder.OpenElement(31, "a");
            // A plain navigation link built by string concatenation. For RoleId "7" the target is
            // /tracking/changes/7.
            formBuilder.AddAttribute(32, "href", "/tracking/changes/" + RoleId);
            formBuilder.AddAttribute(33, "class", "btn btn-outline-primary m-1");
            formBuilder.AddContent(34, CoreLocalizer[CoreResource.Changes_History].Value);
            formBuilder.CloseElement();
            formBuilder.CloseElement();
        }));
        builder.CloseComponent();
    }
}
