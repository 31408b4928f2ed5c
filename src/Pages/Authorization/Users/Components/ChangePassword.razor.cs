/*
 * Renders a password-change card whose form binds the old and new password fields to the Input DTO
 * and validates them with data annotations. Unlike the email and mobile forms, it is not tied to a
 * modal: it has no cascaded modal instance and no confirmation step. A valid submit sends Input
 * straight to AccountService.ChangeUserPassword, and the result is handed to ShowToast with the
 * toast service. The form stays on the page afterwards, with both fields still holding what was
 * typed.
 */
using System.Linq.Expressions;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using SeldeLia.DevKit.Authorization.Dtos.Account;
using SeldeLia.DevKit.Authorization.Resources;
using SeldeLia.DevKit.Authorization.Services.Account;
using SeldeLia.DevKit.Authorization.Services.Otps;
using SeldeLia.DevKit.Authorization.Services.Roles;
using SeldeLia.DevKit.Authorization.Services.Users;
using SeldeLia.DevKit.Authorization.UI.Resources;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Web.Blazor.Server;
using SeldeLia.DevKit.Web.Blazor.Server.CookieAuthentication;
using SeldeLia.DevKit.Web.Blazor.Server.Extensions;
using SeldeLia.DevKit.Web.Blazor.Server.Resources;
using SeldeLia.DevKit.Web.Blazor.Server.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace SeldeLia.DevKit.Authorization.UI.Pages.Authorization.Users.Components;

[Authorize]
public class ChangePassword : ComponentBase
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
    /// The single DTO is shared by the form model, both password bindings and the service call. The
    /// typed values stay in it after submitting, because nothing here replaces or clears it.
    /// </summary>
    ChangeUserPasswordDto Input = new();

    #endregion

    /// <summary>
    /// The render tree is written by hand. The outer card and the EditForm's child content use one
    /// continuous range of sequence numbers, which Blazor's diffing needs to stay unique and
    /// unchanged between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "card-header");
        builder.OpenElement(4, "h5");
        builder.AddContent(5, AuthorizationUILocalizer[AuthorizationUIResource.Users_Change_Password_Title]);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(6, "\r\n    ");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "card-body");
        // The EditForm sits inside the card body. It is opened after the card-header element
        // closes and before the card-body element closes, so the three closing calls at the end
        // must stay in that order.
        builder.OpenComponent<EditForm>(9);
        builder.AddComponentParameter(10, "Model", Input);
        // EditForm calls ChangeUserPassword only after DataAnnotationsValidator finds Input valid,
        // so the service never sees a form that fails its annotations.
        builder.AddComponentParameter(11, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, ChangeUserPassword));
        builder.AddAttribute(12, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
        {
            formBuilder.OpenComponent<DataAnnotationsValidator>(13);
            formBuilder.CloseComponent();
            formBuilder.AddMarkupContent(14, "\r\n\r\n            ");

            formBuilder.OpenElement(15, "div");
            formBuilder.AddAttribute(16, "class", "form-group p-2");
            formBuilder.OpenComponent<InputText>(17);
            // Parameters that InputText does not declare, such as type and autocomplete here, are
            // captured into its AdditionalAttributes and rendered on the input element, so this
            // makes a masked password box.
            formBuilder.AddComponentParameter(18, "type", "password");
            formBuilder.AddComponentParameter(19, "placeholder", AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Change_OldPassword_Placeholder]);
            formBuilder.AddComponentParameter(20, "class", "form-control");
            formBuilder.AddComponentParameter(21, "autocomplete", "off");
            // The old password is bound two ways. ValueChanged writes into Input.OldPassword, and
            // ValueExpression gives validation the field identity that InputText requires.
            formBuilder.AddComponentParameter(22, "Value", Input.OldPassword);
            formBuilder.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Input.OldPassword = value));
            formBuilder.AddComponentParameter(24, "ValueExpression", (Expression<Func<string>>)(() => Input.OldPassword));
            formBuilder.CloseComponent();
            formBuilder.AddMarkupContent(25, "\r\n                ");
            formBuilder.OpenComponent<ValidationMessage<string>>(26);
            // This points at Input.OldPassword, so only that field's errors are shown under the
            // first box.
            formBuilder.AddComponentParameter(27, "For", (Expression<Func<string>>)(() => Input.OldPassword));
            formBuilder.AddComponentParameter(28, "class", "text-danger");
            formBuilder.CloseComponent();
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(29, "\r\n\r\n            ");

            formBuilder.OpenElement(30, "div");
            formBuilder.AddAttribute(31, "class", "form-group p-2");
            formBuilder.OpenComponent<InputText>(32);
            formBuilder.AddComponentParameter(33, "type", "password");
            formBuilder.AddComponentParameter(34, "placeholder", AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Change_NewPassword_Placeholder]);
            formBuilder.AddComponentParameter(35, "class", "form-control");
            formBuilder.AddComponentParameter(36, "autocomplete", "off");
            // The new password uses the same binding pattern, writing into Input.NewPassword. Its
            // ValueExpression and its ValidationMessage For must both point at that property.
            formBuilder.AddComponentParameter(37, "Value", Input.NewPassword);
            formBuilder.AddComponentParameter(38, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Input.NewPassword = value));
            formBuilder.AddComponentParameter(39, "ValueExpression", (Expression<Func<string>>)(() => Input.NewPassword));
            formBuilder.CloseComponent();
            formBuilder.AddMarkupContent(40, "\r\n                ");
            formBuilder.OpenComponent<ValidationMessage<string>>(41);
            formBuilder.AddComponentParameter(42, "For", (Expression<Func<string>>)(() => Input.NewPassword));
            formBuilder.AddComponentParameter(43, "class", "text-danger");
            formBuilder.CloseComponent();
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(44, "\r\n\r\n            ");

            // The form has no Cancel link, because nothing cascades a modal instance into this
            // component to close.
            formBuilder.OpenElement(45, "div");
            formBuilder.AddAttribute(46, "class", "form-group p-2");
            formBuilder.OpenElement(47, "button");
            formBuilder.AddAttribute(48, "type", "submit");
            formBuilder.AddAttribute(49, "class", "btn btn-success mr-1");
            formBuilder.AddContent(50, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Change_Btn]);
            formBuilder.CloseElement();
            formBuilder.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    private async Task ChangeUserPassword()
    {
        // There is no confirmation prompt. The request goes out as soon as validation passes, and
        // repeated clicks on submit each send Input again.
        var result = await AccountService.ChangeUserPassword(Input);
        // Unlike the modal forms, the result goes only to ShowToast. Nothing is published and
        // nothing is closed, so the card stays in place.
        result.ShowToast(ToastService);
    }
}
