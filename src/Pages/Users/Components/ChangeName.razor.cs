/*
 * Lets a user change their name from inside a Blazored modal. Unlike the email and mobile
 * components, ChangeUserName asks for no confirmation and calls IUserService.ChangeName with Input
 * directly. The result passes through ShowErrorToast, then PublishMessage with
 * Constants.NAME_CHANGED, and finally CloseModal on the cascaded modal instance.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using SeldeLia.DevKit.Authorization.Dtos.Users;
using SeldeLia.DevKit.Authorization.Resources;
using SeldeLia.DevKit.Authorization.Services.Account;
using SeldeLia.DevKit.Authorization.Services.Operators;
using SeldeLia.DevKit.Authorization.Services.Otps;
using SeldeLia.DevKit.Authorization.Services.Users;
using SeldeLia.DevKit.Authorization.UI.Helpers;
using SeldeLia.DevKit.Authorization.UI.Resources;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Web.Blazor.Server;
using SeldeLia.DevKit.Web.Blazor.Server.CookieAuthentication;
using SeldeLia.DevKit.Web.Blazor.Server.Extensions;
using SeldeLia.DevKit.Web.Blazor.Server.Resources;
using SeldeLia.DevKit.Web.Blazor.Server.Services;

using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;


namespace SeldeLia.DevKit.Authorization.UI.Pages.Users.Components;

public partial class ChangeName
{
    /// <summary>
    /// Cascaded from the surrounding Blazored modal for the CloseModal call; it is null when no
    /// modal provides it.
    /// </summary>
    [CascadingParameter] BlazoredModalInstance ModalInstance { get; set; }
    [Inject] private MessageService MessageService { get; set; }
    [Inject] private NavigationManager NavigationManager { get; set; }
    [Inject] private IStringLocalizer<CoreResource> CoreLocalizer { get; set; }
    [Inject] private IStringLocalizer<BlazorServerResource> BlazorServerLocalizer { get; set; }
    [Inject] private IStringLocalizer<AuthorizationResource> AuthorizationLocalizer { get; set; }
    [Inject] private IStringLocalizer<AuthorizationUIResource> AuthorizationUILocalizer { get; set; }
    [Inject] private IOperatorService OperatorService { get; set; }
    [Inject] private IAccountService AccountService { get; set; }
    [Inject] private IOtpService OtpService { get; set; }
    [Inject] private IUserService UserService { get; set; }
    [Inject] private IModalService ModalService { get; set; }
    [Inject] private IToastService ToastService { get; set; }
    [Inject] private ICookieAuthenticationService CookieAuthenticationService { get; set; }
    
    
    /// <summary>
    /// Built with the component, so ChangeName never receives a null instance.
    /// </summary>
    private ChangeUserNameDto Input = new ChangeUserNameDto();
    

    async Task ChangeUserName()
    {
        // There is no cancel path here, so every call reaches the service. The extension calls run
        // in order, and PublishMessage receives an empty string as its last argument.
        var result = (await UserService.ChangeName(Input))
            .ShowErrorToast(ToastService)
            .PublishMessage(MessageService, Constants.NAME_CHANGED, "");
        // Receives the value returned by PublishMessage together with the cascaded modal instance.
        result.CloseModal(ModalInstance);
    }
}
