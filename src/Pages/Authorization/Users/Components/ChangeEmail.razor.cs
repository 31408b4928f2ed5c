/*
 * Renders an email-change form that is meant to sit inside a Blazored modal. A single email field
 * is bound to the Input DTO and checked with data annotations. When the form is valid,
 * ChangeUserEmail opens a second modal asking for confirmation, and only after the user confirms
 * does it send Input to UserService.ChangeEmail. The service result then passes through a chain of
 * extension calls covering the error toast, the EMAIL_CHANGED message and closing the hosting
 * modal. Both the Cancel link and that closing step rely on ModalInstance, so a surrounding modal
 * must supply it.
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
public class ChangeEmail : ComponentBase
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
    /// Cascaded by the Blazored modal that shows this component and left null when the component is
    /// rendered outside one. The Cancel link and the final CloseModal call both receive it.
    /// </summary>
    [CascadingParameter] BlazoredModalInstance ModalInstance { get; set; }

    /// <summary>
    /// One DTO instance is shared by the EditForm model, the input binding and the service call, so
    /// exactly what the user typed is what ChangeUserEmail submits.
    /// </summary>
    ChangeUserEmailDto Input = new();

    #endregion

    /// <summary>
    /// Hand-written render tree. Blazor's diffing uses the sequence numbers to match frames between
    /// renders, so they must stay unique, constant and in source order, never computed or reused.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EditForm>(0);
        builder.AddComponentParameter(1, "Model", Input);
        // EditForm raises OnValidSubmit only after DataAnnotationsValidator reports no errors on
        // Input, so an invalid email never reaches the confirmation dialog.
        builder.AddComponentParameter(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, ChangeUserEmail));
        builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
        {
            formBuilder.OpenComponent<DataAnnotationsValidator>(4);
            formBuilder.CloseComponent();
            formBuilder.AddMarkupContent(5, "\r\n\r\n    ");

            formBuilder.OpenElement(6, "div");
            formBuilder.AddAttribute(7, "class", "form-group p-2");
            formBuilder.OpenComponent<InputText>(8);
            formBuilder.AddComponentParameter(9, "placeholder", AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Change_Email_Placeholder]);
            formBuilder.AddComponentParameter(10, "class", "form-control");
            // Value, ValueChanged and ValueExpression together form the two-way binding.
            // ValueChanged writes the typed text into Input.Email, and the re-render feeds it back
            // through Value. ValueExpression lets InputText identify the field for validation, and
            // InputText throws if it is missing.
            formBuilder.AddComponentParameter(11, "Value", Input.Email);
            formBuilder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Input.Email = value));
            formBuilder.AddComponentParameter(13, "ValueExpression", (Expression<Func<string>>)(() => Input.Email));
            formBuilder.CloseComponent();
            formBuilder.AddMarkupContent(14, "\r\n        ");
            formBuilder.OpenComponent<ValidationMessage<string>>(15);
            // For must point at the same Input.Email expression as the input's ValueExpression, or
            // the message will not show that field's errors.
            formBuilder.AddComponentParameter(16, "For", (Expression<Func<string>>)(() => Input.Email));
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
            // Closes the hosting modal as cancelled without calling UserService.
            formBuilder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ModalInstance.CancelAsync()));
            formBuilder.AddAttribute(28, "class", "btn btn-warning text-dark mr-1");
            formBuilder.AddContent(29, BlazorServerLocalizer[BlazorServerResource.Confirm_Dialog_Cancel_Btn]);
            formBuilder.CloseElement();
            formBuilder.CloseElement();
        }));
        builder.CloseComponent();
    }

    private async Task ChangeUserEmail()
    {
        var parameters = new ModalParameters();
        string message = AuthorizationUILocalizer[AuthorizationUIResource.Change_Email_Confirmation];
        parameters.Add("Message", message);

        var options = new ModalOptions { Class = "blazored-modal width-xs-90 width-md-50" };
        // The confirmation opens as a separate modal over this one. Its Message parameter carries
        // the localized question, and the title comes from the shared Blazor server resources.
        var modal = ModalService.Show<ConfirmDialog>(BlazorServerLocalizer[BlazorServerResource.Confirm_Dialog_Title], parameters, options);
        var modalResult = await modal.Result;
        // Declining returns early and leaves this form open with the entered email, so the user
        // can edit it and submit again.
        if (modalResult.Cancelled)
            return;

        // Input is passed only after confirmation, and only once it has passed validation.
        var result = await UserService.ChangeEmail(Input);
        // The calls run in this order on the result: ShowErrorToast with the toast service, then
        // PublishMessage with the MOBILE_CHANGED key and an empty string, then CloseModal on the
        // hosting modal instance.
        result.ShowErrorToast(ToastService).PublishMessage(MessageService, AuthorizationMessageKeys.EMAIL_CHANGED, "").CloseModal(ModalInstance);
    }
}
