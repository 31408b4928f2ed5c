/*
 * Renders a modal form for entering a new role name and submits it to the role service. The Input
 * DTO is the only state: the text box writes into Input.Name, the data-annotation validator checks
 * Input, and HandleCreateRole runs only on a valid submit. That handler passes the service result
 * through the toast, message-publish and modal-close helpers, in that order. The component expects
 * to be shown inside a Blazored modal, because both the submit path and the cancel link use the
 * cascaded ModalInstance.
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
public class CreateRole : ComponentBase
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
    /// Blazored supplies this when the component is shown as modal content. The Cancel link and the
    /// CloseModal step both read it, so rendering this component outside a modal leaves it at its
    /// null default.
    /// </summary>
    [CascadingParameter] BlazoredModalInstance ModalInstance { get; set; } = null!;

    /// <summary>
    /// Form model shared by the EditForm, the InputText binding and the create call. It is created
    /// once per component instance, so typed values stay in it across re-renders.
    /// </summary>
    private CreateRoleDto Input = new();

    /// <summary>
    /// The awaited CreateRole result goes to ShowToast. Whatever ShowToast returns goes to
    /// PublishMessage with the ROLE_CREATED key, and that result then goes to CloseModal with the
    /// cascaded instance.
    /// </summary>
    private async Task HandleCreateRole()
        => (await RoleService
            .CreateRole(Input))
            .ShowToast(ToastService)
            .PublishMessage(message: MessageService, resourceName: AuthorizationMessageKeys.ROLE_CREATED)
            .CloseModal(ModalInstance);

    /// <summary>
    /// This is a hand-written render tree. Each sequence number is a fixed constant tied to one
    /// source position, so the diff can match frames between renders. Changing one number to equal
    /// another frame's number would make Blazor mismatch or rebuild elements.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EditForm>(0);
        builder.AddAttribute(1, "Model", Input);
        // Passing this as the receiver makes the component re-render after the async handler
        // completes.
        builder.AddAttribute(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleCreateRole));
        builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
        {
            // With this validator inside the form, EditForm raises OnValidSubmit only when the
            // data annotations on Input pass.
            formBuilder.OpenComponent<DataAnnotationsValidator>(4);
            formBuilder.CloseComponent();
            formBuilder.AddMarkupContent(5, "\r\n\r\n    ");

            formBuilder.OpenElement(6, "div");
            formBuilder.AddAttribute(7, "class", "form-group p-2");
            formBuilder.OpenComponent<InputText>(8);
            formBuilder.AddAttribute(9, "placeholder", AuthorizationLocalizer[AuthorizationResource.Role_Name]);
            formBuilder.AddAttribute(10, "class", "form-control");
            formBuilder.AddAttribute(11, "Value", Input.Name);
            formBuilder.AddAttribute(12, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => Input.Name = value));
            // InputText needs ValueExpression to know which field it edits and throws without it.
            // The expression links Input.Name to the EditContext, so the ValidationMessage below,
            // which uses the same expression, shows that field's errors.
            formBuilder.AddAttribute(13, "ValueExpression", (Expression<Func<string>>)(() => Input.Name));
            formBuilder.CloseComponent();
            formBuilder.AddMarkupContent(14, "\r\n        ");
            formBuilder.OpenComponent<ValidationMessage<string>>(15);
            formBuilder.AddAttribute(16, "For", (Expression<Func<string>>)(() => Input.Name));
            formBuilder.AddAttribute(17, "class", "text-danger");
            formBuilder.CloseComponent();
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(18, "\r\n\r\n    ");

            formBuilder.OpenElement(19, "div");
            formBuilder.AddAttribute(20, "class", "form-group p-2");
            formBuilder.OpenElement(21, "button");
            formBuilder.AddAttribute(22, "type", "submit");
            formBuilder.AddAttribute(23, "class", "btn btn-primary mr-1");
            formBuilder.AddContent(24, CoreLocalizer[CoreResource.Create].Value);
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(25, "\r\n        ");
            formBuilder.OpenElement(26, "a");
            // The cancel link has no href and is not a submit button. It only cancels the modal
            // instance, so the form is neither validated nor submitted.
            formBuilder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ModalInstance.CancelAsync()));
            formBuilder.AddAttribute(28, "class", "btn btn-warning text-dark mr-1");
            formBuilder.AddContent(29, CoreLocalizer[CoreResource.Cancel].Value);
            formBuilder.CloseElement();
            formBuilder.CloseElement();
        }));
        builder.CloseComponent();
    }
}
