/*
 * Renders a mobile-number change form for display inside a Blazored modal, binding one text field
 * to the Input DTO and validating it with data annotations. A valid submit opens a confirmation
 * modal. Only after the user confirms is Input sent to UserService.ChangeMobile. The result then
 * goes through extension calls for the error toast, publishing the MOBILE_CHANGED message and
 * closing the hosting modal. The Cancel link and that final close both use the cascaded
 * ModalInstance, so the component must be hosted in a modal.
 */
using System.Linq.Expressions;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using SeldeLia.DevKit.Authorization.Dtos.Users;
using SeldeLia.DevKit.Authorization.Resources;
using SeldeLia.DevKit.Authorization.Services.Account;
using SeldeLia.DevKit.Authorization.Services.Otps;
using SeldeLia.DevKit.Authorization.Services.Roles;
using SeldeLia.DevKit.Authorization.Services.Users;
using SeldeLia.DevKit.Authorization.UI.Helpers;
using SeldeLia.DevKit.Authorization.UI.Resources;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Web.Blazor.Server;
using SeldeLia.DevKit.Web.Blazor.Server.Components;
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

namespace SeldeLia.DevKit.Authorization.UI.Pages.Authorization.Users.Components;

[Authorize]
public class ChangeMobile : ComponentBase
{
    #region Fields

    [Inject] private MessageService MessageService { get; set; }
    [Inject] private NavigationManager NavigationManager { get; set; }

    [Inject] private IStringLocalizer<CoreResource> CoreLocalizer { get; set; }
    [Inject] private IStringLocalizer<BlazorServerResource> BlazorServerLocalizer { get; set; }
    [Inject] private IStringLocalizer<AuthorizationResource> AuthorizationLocalizer { get; set; }
    [Inject] private IStringLocalizer<AuthorizationUIResource> AuthorizationUILocalizer { get; set; }

    [Inject] private IRoleService RoleService { get; set; }
    [Inject] private IAccountService AccountService { get; set; }
    [Inject] private IOtpService OtpService { get; set; }
    [Inject] private IUserService UserService { get; set; }

    [Inject] private IModalService ModalService { get; set; }
    [Inject] private IToastService ToastService { get; set; }
    [Inject] private ICookieAuthenticationService CookieAuthenticationService { get; set; }

    /// <summary>
    /// Supplied by the enclosing Blazored modal, and null if no modal cascades one. It is needed by
    /// the Cancel link and by the CloseModal step after the service call.
    /// </summary>
    [CascadingParameter] BlazoredModalInstance ModalInstance { get; set; }

    /// <summary>
    /// The same DTO object backs the form model, the field binding and the ChangeMobile call, so
    /// edits made in the field are what gets submitted.
    /// </summary>
    ChangeUserMobileDto Input = new();

    #endregion

    /// <summary>
    /// Frames are built by hand. The literal sequence numbers let Blazor's diff line up frames
    /// across renders, so keep them unique and fixed when adding or moving elements.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EditForm>(0);
        builder.AddComponentParameter(1, "Model", Input);
        // This fires only when DataAnnotationsValidator accepts Input, so the confirmation and the
        // service call are skipped while the mobile field has errors.
        builder.AddComponentParameter(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, ChangeUserMobile));
        builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
        {
            formBuilder.OpenComponent<DataAnnotationsValidator>(4);
            formBuilder.CloseComponent();
            formBuilder.AddMarkupContent(5, "\r\n\r\n    ");

            formBuilder.OpenElement(6, "div");
            formBuilder.AddAttribute(7, "class", "form-group p-2");
            formBuilder.OpenComponent<InputText>(8);
            formBuilder.AddComponentParameter(9, "placeholder", AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Change_Mobile_Placeholder]);
            formBuilder.AddComponentParameter(10, "class", "form-control");
            // This is a two-way binding. ValueChanged stores each change in Input.Mobile, and
            // Value reflects it on the next render. ValueExpression names the field for the
            // EditContext, and InputText requires it.
            formBuilder.AddComponentParameter(11, "Value", Input.Mobile);
            formBuilder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Input.Mobile = value));
            formBuilder.AddComponentParameter(13, "ValueExpression", (Expression<Func<string>>)(() => Input.Mobile));
            formBuilder.CloseComponent();
            formBuilder.AddMarkupContent(14, "\r\n        ");
            formBuilder.OpenComponent<ValidationMessage<string>>(15);
            // The expression must match the input's ValueExpression so that the validation errors
            // for Input.Mobile appear here.
            formBuilder.AddComponentParameter(16, "For", (Expression<Func<string>>)(() => Input.Mobile));
            formBuilder.AddComponentParameter(17, "class", "text-danger");
            formBuilder.CloseComponent();
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(18, "\r\n\r\n    ");

            formBuilder.OpenElement(19, "div");
            formBuilder.AddAttribute(20, "class", "form-group p-2");
            formBuilder.OpenElement(21, "button");
            formBuilder.AddAttribute(22, "type", "submit");
            formBuilder.AddAttribute(23, "class", "btn btn-primary mr-1");
            formBuilder.AddContent(24, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Change_Btn]);
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(25, "\r\n        ");
            formBuilder.OpenElement(26, "a");
            // Cancel closes the hosting modal as cancelled, and no change request is sent.
            formBuilder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ModalInstance.CancelAsync()));
            formBuilder.AddAttribute(28, "class", "btn btn-warning text-dark mr-1");
            formBuilder.AddContent(29, BlazorServerLocalizer[BlazorServerResource.Confirm_Dialog_Cancel_Btn]);
            formBuilder.CloseElement();
            formBuilder.CloseElement();
        }));
        builder.CloseComponent();
    }

    private async Task ChangeUserMobile()
    {
        var parameters = new ModalParameters();
        string message = AuthorizationUILocalizer[AuthorizationUIResource.Change_Mobile_Confirmation];
        parameters.Add("Message", message);

        var options = new ModalOptions { Class = "blazored-modal width-xs-90 width-md-50" };
        // Shows a stacked confirmation modal with the localized question passed as its Message
        // parameter and a shared dialog title.
        var modal = ModalService.Show<ConfirmDialog>(BlazorServerLocalizer[BlazorServerResource.Confirm_Dialog_Title], parameters, options);
        var modalResult = await modal.Result;
        // If the user declines, the method returns early. The form stays open with the typed
        // number, ready to be resubmitted.
        if (modalResult.Cancelled)
            return;

        // Reached only after both validation and confirmation have succeeded.
        var result = await UserService.ChangeMobile(Input);
        // Applied in sequence: ShowErrorToast with the toast service, then PublishMessage with the
        // MOBILE_CHANGED key and an empty string, then CloseModal with the hosting modal instance.
        result.ShowErrorToast(ToastService).PublishMessage(MessageService, AuthorizationMessageKeys.MOBILE_CHANGED, "").CloseModal(ModalInstance);
    }
}
