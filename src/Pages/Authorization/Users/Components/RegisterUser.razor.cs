/*
 * Backs a registration form shown inside a Blazored modal. It keeps one RegisterUserDto as the
 * form's input. When the handler runs, it sends that input to the account service and passes the
 * returned result through helpers that show a toast, publish a message keyed USER_REGISTERED and
 * close the cascaded modal instance.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using SeldeLia.DevKit.Authorization.Dtos.Account;
using SeldeLia.DevKit.Authorization.Resources;
using SeldeLia.DevKit.Authorization.Services.Account;
using SeldeLia.DevKit.Authorization.Services.Otps;
using SeldeLia.DevKit.Authorization.Services.Roles;
using SeldeLia.DevKit.Authorization.Services.Users;
using SeldeLia.DevKit.Authorization.UI.Helpers;
using SeldeLia.DevKit.Authorization.UI.Resources;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Web.Blazor.Server;
using SeldeLia.DevKit.Web.Blazor.Server.CookieAuthentication;
using SeldeLia.DevKit.Web.Blazor.Server.Extensions;
using SeldeLia.DevKit.Web.Blazor.Server.Resources;
using SeldeLia.DevKit.Web.Blazor.Server.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace SeldeLia.DevKit.Authorization.UI.Pages.Authorization.Users.Components;

[Authorize]
public partial class RegisterUser
{
    #region Properties

    /// <summary>
    /// Cascaded from the enclosing Blazored modal. The final CloseModal call in HandleRegisterUser
    /// acts on this instance, so the component relies on being rendered inside a modal.
    /// </summary>
    [CascadingParameter] private BlazoredModalInstance ModalInstance { get; set; }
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
    /// A single DTO is created with the component and sent as-is to Register, so whatever the form
    /// has written into it at that moment is what gets submitted.
    /// </summary>
    RegisterUserDto Input = new();

    #endregion

    /// <summary>
    /// Each helper in the chain is called on the value the previous call returned. Toast, message
    /// publishing and modal closing therefore run in that order, on the one result from Register.
    /// Nothing here catches exceptions, so an exception thrown by Register propagates out of the
    /// handler.
    /// </summary>
    private async Task HandleRegisterUser()
    {
        // Try to register
        var voidResult = await AccountService.Register(Input);

        voidResult.ShowToast(ToastService)
            .PublishMessage(MessageService, message: AuthorizationMessageKeys.USER_REGISTERED)
            .CloseModal(ModalInstance);
    }
}
