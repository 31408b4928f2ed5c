/*
 * Renders a card holding a two-field password change form and submits it to the account service.
 * Both InputText fields edit the single Input DTO: each reads its current value from Input and
 * writes typed text back through ValueChanged. The DataAnnotationsValidator checks Input's
 * annotations when the form is submitted. Only when that check passes does EditForm call
 * ChangeUserPassword, which sends Input to AccountService.ChangeUserPassword and hands the
 * returned result to ShowToast with the toast service.
 */
using System.Linq.Expressions;
using SeldeLia.DevKit.Authorization.Dtos.Account;
using SeldeLia.DevKit.Authorization.Resources;
using SeldeLia.DevKit.Authorization.Services.Account;
using SeldeLia.DevKit.Authorization.Services.Operators;
using SeldeLia.DevKit.Authorization.Services.Otps;
using SeldeLia.DevKit.Authorization.Services.Users;
using SeldeLia.DevKit.Authorization.UI.Resources;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Web.Blazor.Server.CookieAuthentication;
using SeldeLia.DevKit.Web.Blazor.Server.Extensions;
using SeldeLia.DevKit.Web.Blazor.Server.Resources;
using SeldeLia.DevKit.Web.Blazor.Server.Services;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace SeldeLia.DevKit.Authorization.UI.Pages.Users.Components;

public class ChangePassword : ComponentBase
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
    /// Created once per component instance and shared by the render tree and the submit handler;
    /// the inputs write into it and ChangeUserPassword sends this same object, so what is submitted
    /// is whatever the fields last wrote.
    /// </summary>
    private ChangeUserPasswordDto Input = new();

    /// <summary>
    /// Each sequence number is fixed to one position in this method so the renderer can diff one
    /// render against the next; giving a number to a different position makes Blazor match the
    /// wrong frames. Every Open call must be closed by its matching Close in nesting order, or the
    /// tree is malformed.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "card-header");
        builder.OpenElement(4, "h5");
        builder.AddContent(5, AuthorizationUILocalizer[AuthorizationUIResource.Users_Change_Password_Title].Value);
        builder.CloseElement();
        builder.CloseElement();
        // Whitespace text between header and body; it carries no behaviour.
        builder.AddMarkupContent(6, "\r\n    ");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "card-body");
        builder.OpenComponent<EditForm>(9);
        builder.AddComponentParameter(10, "Model", Input);
        // With OnValidSubmit, EditForm validates first and calls ChangeUserPassword only when the
        // EditContext holds no errors; if any annotation on Input fails, the service is not called
        // and the ValidationMessage elements show the errors instead.
        builder.AddComponentParameter(11, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, ChangeUserPassword));
        // The child content is rebuilt on each render of EditForm, so the Value parameters read
        // Input afresh every time; the EditContext argument is not used.
        builder.AddAttribute(12, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
        {
            // Registers data-annotation validation on the form's EditContext; without it there
            // would be no rules for OnValidSubmit to check, so any input would be submitted.
            formBuilder.OpenComponent<DataAnnotationsValidator>(13);
            formBuilder.CloseComponent();
            formBuilder.AddMarkupContent(14, "\r\n\r\n            ");

            formBuilder.OpenElement(15, "div");
            formBuilder.AddAttribute(16, "class", "form-group p-2");
            formBuilder.OpenComponent<InputText>(17);
            // type is passed through to the rendered input as an extra attribute, masking the
            // typed text; autocomplete off asks the browser not to fill the field.
            formBuilder.AddComponentParameter(18, "type", "password");
            formBuilder.AddComponentParameter(19, "placeholder", AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Change_OldPassword_Placeholder].Value);
            formBuilder.AddComponentParameter(20, "class", "form-control f-sm");
            formBuilder.AddComponentParameter(21, "autocomplete", "off");
            formBuilder.AddComponentParameter(22, "Value", Input.OldPassword);
            formBuilder.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Input.OldPassword = value));
            // ValueExpression lets InputText identify the OldPassword field in the EditContext,
            // which both validation and the ValidationMessage below rely on; InputText throws if
            // it is missing.
            formBuilder.AddComponentParameter(24, "ValueExpression", (Expression<Func<string>>)(() => Input.OldPassword));
            formBuilder.CloseComponent();
            formBuilder.AddMarkupContent(25, "\r\n                ");
            formBuilder.OpenComponent<ValidationMessage<string>>(26);
            // Shows only the messages recorded for Input.OldPassword, matched through the same
            // expression the input uses.
            formBuilder.AddComponentParameter(27, "For", (Expression<Func<string>>)(() => Input.OldPassword));
            formBuilder.AddComponentParameter(28, "class", "text-danger f-sm");
            formBuilder.CloseComponent();
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(29, "\r\n\r\n            ");

            formBuilder.OpenElement(30, "div");
            formBuilder.AddAttribute(31, "class", "form-group p-2");
            formBuilder.OpenComponent<InputText>(32);
            formBuilder.AddComponentParameter(33, "type", "password");
            formBuilder.AddComponentParameter(34, "placeholder", AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Change_NewPassword_Placeholder].Value);
            formBuilder.AddComponentParameter(35, "class", "form-control f-sm");
            formBuilder.AddComponentParameter(36, "autocomplete", "off");
            formBuilder.AddComponentParameter(37, "Value", Input.NewPassword);
            formBuilder.AddComponentParameter(38, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Input.NewPassword = value));
            // Same binding pattern as the old password field, targeting NewPassword.
            formBuilder.AddComponentParameter(39, "ValueExpression", (Expression<Func<string>>)(() => Input.NewPassword));
            formBuilder.CloseComponent();
            formBuilder.AddMarkupContent(40, "\r\n                ");
            formBuilder.OpenComponent<ValidationMessage<string>>(41);
            formBuilder.AddComponentParameter(42, "For", (Expression<Func<string>>)(() => Input.NewPassword));
            formBuilder.AddComponentParameter(43, "class", "text-danger f-sm");
            formBuilder.CloseComponent();
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(44, "\r\n\r\n            ");

            formBuilder.OpenElement(45, "div");
            formBuilder.AddAttribute(46, "class", "form-group p-2");
            formBuilder.OpenElement(47, "button");
            // A submit button inside the EditForm starts its submit handling and therefore the
            // validation step.
            formBuilder.AddAttribute(48, "type", "submit");
            formBuilder.AddAttribute(49, "class", "btn f-sm btn-success mr-1");
            formBuilder.AddContent(50, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Change_Btn].Value);
            formBuilder.CloseElement();
            formBuilder.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }
    
    /// <summary>
    /// Runs only after validation passes. Awaits the account service's result and passes it to
    /// ShowToast with ToastService, so the message the user sees comes from that result; Input is
    /// left as it was.
    /// </summary>
    private async Task ChangeUserPassword()
    {
        var result = await AccountService.ChangeUserPassword(Input);
        result.ShowToast(ToastService);
    }
}
