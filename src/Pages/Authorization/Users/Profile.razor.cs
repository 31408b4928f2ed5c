/*
 * A Blazor Server page, restricted to signed-in users, that lets the current user review and
 * change their own email, mobile, two-factor setting and password. OnInitializedAsync subscribes
 * to MessageService and loads the user through GetCurrentUser, which stores the result in the User
 * field. BuildRenderTree reads that field and AuthorizationSettings to draw the cards.
 * Confirmation links run SendConfirmationCode, which asks for consent in a dialog, requests an OTP
 * and leaves the page for the OTP screen. The two-factor button runs ToggleTwoFactor, which
 * confirms, flips the flag on the server and reloads User; email or mobile change messages also
 * reload it, and Dispose removes the subscription.
 */
using SeldeLia.DevKit.Application.Dtos;
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Authorization.Dtos.Accounts;
using SeldeLia.DevKit.Authorization.Dtos.Otps;
using SeldeLia.DevKit.Authorization.Dtos.Roles;
using SeldeLia.DevKit.Authorization.Dtos.Users;
using SeldeLia.DevKit.Authorization.Infrastructure;
using SeldeLia.DevKit.Authorization.Resources;
using SeldeLia.DevKit.Authorization.Services.Account;
using SeldeLia.DevKit.Authorization.Services.Otps;
using SeldeLia.DevKit.Authorization.Services.Roles;
using SeldeLia.DevKit.Authorization.Services.Users;
using SeldeLia.DevKit.Authorization.UI.Pages.Authorization.Users.Components;
using SeldeLia.DevKit.Authorization.UI.Helpers;
using SeldeLia.DevKit.Authorization.UI.Resources;
using SeldeLia.DevKit.Core.Models;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Web.Blazor.Server.Components;
using SeldeLia.DevKit.Web.Blazor.Server.CookieAuthentication;
using SeldeLia.DevKit.Web.Blazor.Server.Resources;
using SeldeLia.DevKit.Web.Blazor.Server.Services;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.Net;
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Web.Blazor.Server.Extensions;
using SeldeLia.DevKit.Core.Dtos;
using SeldeLia.DevKit.Application.Commands;

namespace SeldeLia.DevKit.Authorization.UI.Pages.Authorization.Users
{
    /// <summary>
    /// The Authorize attribute keeps anonymous visitors off this route, so CurrentUser can be
    /// expected to carry a user id when GetCurrentUser runs.
    /// </summary>
    [Authorize]
    [Route("/user/profile")]
    public class Profile : ComponentBase, IDisposable
    {
        /// <summary>
        /// The flags in AuthorizationSettings.Settings decide which confirmation badges and whether
        /// the two-factor card are drawn; they are read on every render.
        /// </summary>
        [Inject] private AuthorizationSettings AuthorizationSettings { get; set; } = default!;
        /// <summary>
        /// Supplies the id that GetCurrentUser passes to UserService, so the page only ever loads
        /// the signed-in user's own record.
        /// </summary>
        [Inject] private ICurrentUser CurrentUser { get; set; } = default!;
        /// <summary>
        /// Shared message bus: HandleReceivedMessage is attached in OnInitializedAsync and must be
        /// detached in Dispose.
        /// </summary>
        [Inject] private MessageService MessageService { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        [Inject] private IStringLocalizer<CoreResource> CoreLocalizer { get; set; } = default!;
        [Inject] private IStringLocalizer<BlazorServerResource> BlazorServerLocalizer { get; set; } = default!;
        [Inject] private IStringLocalizer<AuthorizationResource> AuthorizationLocalizer { get; set; } = default!;
        [Inject] private IStringLocalizer<AuthorizationUIResource> AuthorizationUILocalizer { get; set; } = default!;
        [Inject] private IRoleService RoleService { get; set; } = default!;
        [Inject] private IAccountService AccountService { get; set; } = default!;
        [Inject] private IOtpService OtpService { get; set; } = default!;
        [Inject] private IUserService UserService { get; set; } = default!;
        [Inject] private IModalService ModalService { get; set; } = default!;
        [Inject] private IToastService ToastService { get; set; } = default!;
        [Inject] private ICookieAuthenticationService CookieAuthenticationService { get; set; } = default!;

        /// <summary>
        /// Starts as an empty dto so the first render, which can happen before the load finishes,
        /// has an object to read. It is replaced only when a load succeeds, so a failed reload
        /// keeps the previously shown values.
        /// </summary>
        private GetUserDto User = new GetUserDto();

        /// <summary>
        /// Hand-written render tree. Each sequence number belongs to one fixed source position and
        /// they increase down the method; both arms of every if/else use their own numbers so
        /// Blazor's diff can tell the branches apart. Changing or reusing numbers can cause wrong
        /// UI updates.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // These icon strings are added with AddMarkupContent, so they are inserted as raw
            // HTML, not escaped text; only constant markup belongs here.
            const string modalClass = "blazored-modal width-xs-90 width-md-50";
            const string confirmedIcon = "<i class=\"bi bi-check-circle\"></i> ";
            const string warningIcon = "<i class=\"bi bi-exclamation-circle\"></i> ";
            const string editIcon = "<i class=\"bi bi-pencil-square\"></i> ";

            // PageTitle receives its text as a ChildContent fragment, which sets the browser tab
            // title from the localized resource.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
                titleBuilder.AddContent(2, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Page_Title].Value)));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n\r\n");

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
            builder.AddContent(17, AuthorizationLocalizer[AuthorizationResource.User_Email].Value);
            builder.CloseElement();
            builder.AddMarkupContent(18, "\r\n                        ");
            builder.OpenElement(19, "p");
            builder.AddAttribute(20, "class", "mb-0");
            builder.AddContent(21, User.Email);
            builder.CloseElement();
            // The email badge appears when either flag is on. Example: EnableMobileConfirmation
            // false and ForceEmailConfirmationOnRegister true shows the email badge while the
            // mobile card below shows none.
            if (AuthorizationSettings.Settings.EnableMobileConfirmation || AuthorizationSettings.Settings.ForceEmailConfirmationOnRegister)
            {
                builder.OpenElement(22, "small");
                builder.AddAttribute(23, "class", "text-muted");
                if (User.Account.EmailConfirmed)
                {
                    builder.OpenElement(24, "span");
                    builder.AddAttribute(25, "class", "text-success");
                    builder.AddMarkupContent(26, confirmedIcon);
                    builder.AddContent(27, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Confirmed_Label].Value);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(28, "a");
                    // The lambda reads User.Email when clicked, not when rendered, so it uses
                    // whatever User holds after the latest reload.
                    builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SendConfirmationCode(User.Email)));
                    builder.AddAttribute(30, "class", "cursor-pointer text-danger");
                    builder.AddMarkupContent(31, warningIcon);
                    builder.AddContent(32, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Confirm_Email_Btn].Value);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(33, "\r\n                    ");
            builder.OpenElement(34, "a");
            builder.AddAttribute(35, "class", "btn btn-outline-warning btn-sm");
            // The modal's result is not awaited here; the page refreshes the shown email only when
            // HandleReceivedMessage receives EMAIL_CHANGED.
            builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                ModalService.Show<ChangeEmail>(AuthorizationUILocalizer[AuthorizationUIResource.Change_Email_Page_Title], new ModalOptions() { Class = modalClass });
            }));
            builder.AddMarkupContent(37, editIcon);
            builder.AddContent(38, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Change_Label].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(39, "\r\n        ");

            // Mobile card
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "col-md-6 col-12 form-group p-2");
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "card mb-3");
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "card-body d-flex align-items-center");
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "flex-grow-1");
            builder.OpenElement(48, "h5");
            builder.AddContent(49, AuthorizationLocalizer[AuthorizationResource.User_Mobile].Value);
            builder.CloseElement();
            builder.AddMarkupContent(50, "\r\n                        ");
            builder.OpenElement(51, "p");
            builder.AddAttribute(52, "class", "mb-0");
            builder.AddContent(53, User.Mobile);
            builder.CloseElement();
            // Unlike the email card, the mobile badge depends on EnableMobileConfirmation alone.
            if (AuthorizationSettings.Settings.EnableMobileConfirmation)
            {
                builder.OpenElement(54, "small");
                builder.AddAttribute(55, "class", "text-muted");
                if (User.Account.MobileConfirmed)
                {
                    builder.OpenElement(56, "span");
                    builder.AddAttribute(57, "class", "text-success");
                    builder.AddMarkupContent(58, confirmedIcon);
                    builder.AddContent(59, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Confirmed_Label].Value);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(60, "a");
                    // Same confirmation flow as email, passing the mobile number as the contact to
                    // verify.
                    builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SendConfirmationCode(User.Mobile)));
                    builder.AddAttribute(62, "class", "cursor-pointer text-danger");
                    builder.AddMarkupContent(63, warningIcon);
                    builder.AddContent(64, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Confirm_Mobile_Btn].Value);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(65, "\r\n                    ");
            builder.OpenElement(66, "a");
            builder.AddAttribute(67, "class", "btn btn-outline-warning btn-sm");
            builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                // As with the email modal, the displayed number is refreshed through a
                // MOBILE_CHANGED message, not through this modal's result.
                ModalService.Show<ChangeMobile>(AuthorizationUILocalizer[AuthorizationUIResource.Change_Mobile_Page_Title], new ModalOptions() { Class = modalClass });
            }));
            builder.AddMarkupContent(69, editIcon);
            builder.AddContent(70, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Change_Label].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(71, "\r\n        ");

            // Two factor card
            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "col-12 form-group p-2");
            if (AuthorizationSettings.Settings.EnableTwoFactor)
            {
                // Read once so the status label, the warning and the button all reflect the same
                // value within one render.
                bool twoFactorEnabled = User.Account.TwoFactorEnabled;

                builder.OpenElement(74, "div");
                builder.AddAttribute(75, "class", "card mb-3");
                builder.OpenElement(76, "div");
                builder.AddAttribute(77, "class", "card-body d-flex align-items-center");
                builder.OpenElement(78, "div");
                builder.AddAttribute(79, "class", "flex-grow-1");
                builder.OpenElement(80, "h5");
                builder.AddContent(81, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Two_Factor_Label].Value);
                builder.CloseElement();
                builder.AddMarkupContent(82, "\r\n                            ");
                builder.OpenElement(83, "small");
                builder.AddAttribute(84, "class", "text-muted");
                if (twoFactorEnabled)
                {
                    builder.OpenElement(85, "span");
                    builder.AddAttribute(86, "class", "text-success");
                    builder.AddMarkupContent(87, confirmedIcon);
                    builder.AddContent(88, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Enabled_Label].Value);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(89, "span");
                    builder.AddAttribute(90, "class", "text-danger");
                    builder.AddMarkupContent(91, confirmedIcon);
                    builder.AddContent(92, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Not_Enabled_Label].Value);
                    builder.CloseElement();
                }
                builder.CloseElement();
                // Warns that two-factor is on but has nowhere to send codes. Example:
                // TwoFactorEnabled true, EmailConfirmed false, MobileConfirmed false shows the
                // warning; confirming either contact hides it.
                if (twoFactorEnabled && !User.Account.EmailConfirmed && !User.Account.MobileConfirmed)
                {
                    builder.AddMarkupContent(93, "<br>\r\n                                ");
                    builder.OpenElement(94, "small");
                    builder.AddAttribute(95, "class", "text-warning");
                    builder.AddMarkupContent(96, warningIcon);
                    builder.AddContent(97, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Two_Factor_Not_Applicable_Warning].Value);
                    builder.CloseElement();
                }
                builder.CloseElement();
                // Both buttons call the same ToggleTwoFactor; only the styling and label differ,
                // and the direction of the change is decided inside that method from User.Account.
                if (twoFactorEnabled)
                {
                    builder.OpenElement(98, "a");
                    builder.AddAttribute(99, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleTwoFactor));
                    builder.AddAttribute(100, "class", "btn btn-outline-danger btn-sm");
                    builder.AddMarkupContent(101, "<i class=\"bi bi-ban\"></i> ");
                    builder.AddContent(102, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Two_Factor_Disable_Label].Value);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(103, "a");
                    builder.AddAttribute(104, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleTwoFactor));
                    builder.AddAttribute(105, "class", "btn btn-outline-success btn-sm");
                    builder.AddMarkupContent(106, confirmedIcon);
                    builder.AddContent(107, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Two_Factor_Enable_Label].Value);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(108, "\r\n        ");

            // Password card
            builder.OpenElement(109, "div");
            builder.AddAttribute(110, "class", "col-12 form-group p-2");
            // The password form is a separate child component with no parameters, so it works on
            // its own without this page's User.
            builder.OpenComponent<ChangePassword>(111);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Subscribing before the await means a change message that arrives while the first load is
        /// in progress still triggers a reload.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            MessageService.OnMessage += HandleReceivedMessage;
            await GetCurrentUser();
        }

        /// <summary>
        /// Fetches the signed-in user by id. On success it replaces User; on failure it shows the
        /// error as a toast and leaves User unchanged. It does not request a rerender itself:
        /// lifecycle and event-callback callers get one automatically, while HandleReceivedMessage
        /// calls StateHasChanged.
        /// </summary>
        private async Task GetCurrentUser()
        {
            var request = await UserService.GetUserById(CurrentUser.GetUserId());
            if (request.IsSuccess is true)
            {
                User = request.Value;
                return;
            }

            request.ShowErrorToast(ToastService);
        }

        /// <summary>
        /// Confirms a contact (email or mobile) in three steps: the user agrees in a dialog, an OTP
        /// is requested for that contact, and the browser moves to the OTP page. The contact string
        /// is inserted into the localized message as its first format argument.
        /// </summary>
        private async Task SendConfirmationCode(string contact)
        {
            ModalParameters formParameters = new();
            string message = string.Format(AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Confirm_Email_Message], contact);
            formParameters.Add(nameof(InformationDialog.Message), message);
            var formModal = ModalService.Show<InformationDialog>(BlazorServerLocalizer[BlazorServerResource.Information_Dialog_Title], formParameters, new ModalOptions() { Class = "blazored-modal width-xs-90 width-md-50" });
            // Waits for the dialog to close; cancelling returns before any OTP is requested.
            var modalResult = await formModal.Result;
            if (modalResult.Cancelled)
            {
                return;
            }

            // The OTP request pairs the loaded user's id with the contact being confirmed; on
            // failure the error toast is shown and the page stays as it was.
            var request = await OtpService.SendConfirmationOtp(SendOtpDto.Create(User.Id, contact));
            if (request.IsSuccess is not true)
            {
                request.ShowErrorToast(ToastService);
                return;
            }

            // The response's EntityId becomes the token query value, and returnUrl sends the user
            // back to this profile page once verification is done.
            string url = "/verifyotp?token=" + request.Value.EntityId + "&returnUrl=/user/profile";
            // forceLoad true makes the browser perform a full page load instead of Blazor's in-app
            // navigation.
            NavigationManager.NavigateTo(url, true);
        }

        /// <summary>
        /// Shows an enable or disable prompt that matches the current state; if the user confirms,
        /// it asks the server for the opposite state and reloads the user on success.
        /// </summary>
        private async Task ToggleTwoFactor()
        {
            ModalParameters formParameters = new();
            // The enable text is the default and is replaced only when two-factor is currently on,
            // so the prompt always describes the action about to happen.
            string message = AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Enable_Two_Factor_Message];
            if (User.Account.TwoFactorEnabled)
            {
                message = AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Disable_Two_Factor_Message];
            }

            formParameters.Add(nameof(InformationDialog.Message), message);
            var formModal = ModalService.Show<InformationDialog>(BlazorServerLocalizer[BlazorServerResource.Information_Dialog_Title], formParameters, new ModalOptions() { Class = "blazored-modal width-xs-90 width-md-50" });
            var modalResult = await formModal.Result;
            if (modalResult.Cancelled)
            {
                return;
            }

            // The new value is the negation of what the page last loaded. A stale User would flip
            // it relative to that stale value, which is why the page reloads afterwards.
            var request = await AccountService.SetUserTwoFactor(User.Id, !User.Account.TwoFactorEnabled);
            if (request.IsSuccess is true)
            {
                // Reloading from the server, instead of flipping the local flag, keeps the card in
                // line with what was actually stored.
                await GetCurrentUser();
            }
            else
            {
                request.ShowErrorToast(ToastService);
            }
        }

        /// <summary>
        /// Declared async void to fit the void-returning event; nothing awaits it. It reacts only
        /// to EMAIL_CHANGED and MOBILE_CHANGED and ignores every other key.
        /// </summary>
        private async void HandleReceivedMessage(string messageKey)
        {
            if (messageKey == AuthorizationMessageKeys.EMAIL_CHANGED || messageKey == AuthorizationMessageKeys.MOBILE_CHANGED)
            {
                await GetCurrentUser();
                // The message does not come through a Blazor UI event callback, so the component
                // must ask for a rerender itself after reloading.
                StateHasChanged();
            }
        }

        /// <summary>
        /// Detaches the handler so that MessageService stops calling into this component after the
        /// page is gone and no longer holds a reference to it.
        /// </summary>
        public void Dispose()
        {
            MessageService.OnMessage -= HandleReceivedMessage;
        }
    }
}
