/*
 * Declares an _Imports class whose Execute method is empty and whose injected properties cover
 * messaging, navigation, four localizers, the operator, account, OTP and user services, modal and
 * toast services and cookie authentication. None of these properties is read in the class itself.
 */
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Authorization.Resources;
using SeldeLia.DevKit.Authorization.Services.Account;
using SeldeLia.DevKit.Authorization.Services.Operators;
using SeldeLia.DevKit.Authorization.Services.Otps;
using SeldeLia.DevKit.Authorization.Services.Users;
using SeldeLia.DevKit.Authorization.UI.Resources;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Web.Blazor.Server.CookieAuthentication;
using SeldeLia.DevKit.Web.Blazor.Server.Resources;
using SeldeLia.DevKit.Web.Blazor.Server.Services;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace SeldeLia.DevKit.Authorization.UI.Pages
{
    public class _Imports
    {
        /// <summary>
        /// Empty body: calling it has no effect.
        /// </summary>
        protected void Execute()
        {
        }

        /// <summary>
        /// Unlike most services here, MessageService is requested as a concrete class, so the
        /// container must register that class itself rather than an interface.
        /// </summary>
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

        /// <summary>
        /// default! keeps the starting value null while suppressing nullable warnings, which is the
        /// same starting value as the properties here that have no initializer.
        /// </summary>
        [Inject]
        private IOperatorService OperatorService { get; set; } = default!;

        [Inject]
        private IAccountService AccountService { get; set; } = default!;

        [Inject]
        private IOtpService OtpService { get; set; } = default!;

        [Inject]
        private IUserService UserService { get; set; } = default!;

        [Inject]
        private IModalService ModalService { get; set; }

        [Inject]
        private IToastService ToastService { get; set; } = default!;

        [Inject]
        private ICookieAuthenticationService CookieAuthenticationService { get; set; } = default!;
    }
}
