/*
 * Renders the signed-in user's profile page by building the render tree by hand. The page has a
 * title, cards for name, an optional two-factor card, cards for email and mobile, and a
 * password-change component. User data is loaded through UserService into the User field, which
 * every card reads while rendering. Change buttons open modal dialogs, confirmation links send a
 * one-time code and reload to the OTP page, and the two-factor button toggles the flag after a
 * confirmation dialog. A MessageService subscription, added on initialization and removed in
 * Dispose, reloads the user when a name, email or mobile change message arrives.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Authorization.Dtos.Users;
using SeldeLia.DevKit.Authorization.Infrastructure;
using SeldeLia.DevKit.Authorization.Resources;
using SeldeLia.DevKit.Authorization.Services.Account;
using SeldeLia.DevKit.Authorization.Services.Operators;
using SeldeLia.DevKit.Authorization.Services.Otps;
using SeldeLia.DevKit.Authorization.Services.Users;
using SeldeLia.DevKit.Authorization.UI.Pages.Users.Components;
using SeldeLia.DevKit.Authorization.UI.Helpers;
using SeldeLia.DevKit.Authorization.UI.Resources;
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Web.Blazor.Server.Components;
using SeldeLia.DevKit.Web.Blazor.Server.CookieAuthentication;
using SeldeLia.DevKit.Web.Blazor.Server.Extensions;
using SeldeLia.DevKit.Web.Blazor.Server.Resources;
using SeldeLia.DevKit.Web.Blazor.Server.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace SeldeLia.DevKit.Authorization.UI.Pages.Users
{
    /// <summary>
    /// Only authenticated users reach this route, and GetCurrentUser relies on CurrentUser to
    /// identify whose profile to load.
    /// </summary>
    [Authorize]
    [Route("/user/profile")]
    public class Profile : ComponentBase, IDisposable
    {
        /// <summary>
        /// Its Settings flags decide which cards and confirmation links appear; they are read on
        /// every render, not cached.
        /// </summary>
        [Inject]
        private AuthorizationSettings AuthorizationSettings { get; set; }

        #region DI
        [Inject]
        private ICurrentUser CurrentUser { get; set; }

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

        #endregion

        /// <summary>
        /// Starts as an empty dto so the first render, which can happen before the load in
        /// OnInitializedAsync completes, has an object to read; each successful GetCurrentUser
        /// replaces it wholesale.
        /// </summary>
        private GetUserDto User = new();

        /// <summary>
        /// Sequence numbers are fixed literals so Blazor's diff can match frames between renders;
        /// each card helper runs inside its own region, which gives it a fresh sequence scope and
        /// lets OpenCard reuse 0 to 12 for every card without clashing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // The title text is written through a child fragment with its own builder, so sequence
            // 2 there is separate from the outer numbering.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Page_Title])));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "container mt-3");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "row");

            builder.OpenRegion(7);
            BuildNameCard(builder);
            builder.CloseRegion();

            // Keeping the optional two-factor card in region 8 means its presence or absence does
            // not disturb sequence matching for the email and mobile cards after it.
            if (AuthorizationSettings.Settings.EnableTwoFactor)
            {
                builder.OpenRegion(8);
                BuildTwoFactorCard(builder);
                builder.CloseRegion();
            }

            builder.OpenRegion(9);
            BuildEmailCard(builder);
            builder.CloseRegion();

            builder.OpenRegion(10);
            BuildMobileCard(builder);
            builder.CloseRegion();

            // The password form is a separate full-width component with no parameters;
            // GetCurrentUser does not refresh it.
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "col-12 form-group p-2");
            builder.OpenComponent<ChangePassword>(13);
            builder.CloseComponent();
            builder.CloseElement();

            // Closes the row and then the container, in reverse of their opening order.
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildNameCard(RenderTreeBuilder builder)
        {
            OpenCard(builder, AuthorizationLocalizer[AuthorizationResource.Name]);
            AddCardValue(builder, User.Name);
            // OpenCard leaves four elements open; this ends the text column so the change button
            // sits beside it, and CloseCard then closes the remaining three.
            builder.CloseElement();

            AddChangeButton<ChangeName>(builder, AuthorizationUIResource.Change_Name_Page_Title);
            CloseCard(builder);
        }

        private void BuildTwoFactorCard(RenderTreeBuilder builder)
        {
            // Read once so the label, colour, icon and button text all reflect the same value
            // within one render.
            var twoFactorEnabled = User.Account.TwoFactorEnabled;

            OpenCard(builder, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Two_Factor_Label]);

            builder.OpenElement(20, "small");
            builder.AddAttribute(21, "class", "text-muted");
            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "class", twoFactorEnabled ? "text-success" : "text-danger f-sm");
            builder.AddMarkupContent(24, "<i class=\"bi bi-check-circle\"></i> ");
            builder.AddContent(25, twoFactorEnabled
                ? AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Enabled_Label]
                : AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Not_Enabled_Label]);
            builder.CloseElement();
            builder.CloseElement();

            // Warns when two-factor is on while neither contact is confirmed, for example
            // TwoFactorEnabled true with EmailConfirmed and MobileConfirmed both false.
            if (twoFactorEnabled && !User.Account.EmailConfirmed && !User.Account.MobileConfirmed)
            {
                builder.AddMarkupContent(26, "<br>");
                builder.OpenElement(27, "small");
                builder.AddAttribute(28, "class", "text-warning");
                builder.AddMarkupContent(29, "<i class=\"bi bi-exclamation-circle\"></i> ");
                builder.AddContent(30, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Two_Factor_Not_Applicable_Warning]);
                builder.CloseElement();
            }
            // Closes the text column opened by OpenCard, before the toggle button is added beside
            // it.
            builder.CloseElement();

            builder.OpenElement(31, "a");
            // Creating the callback with this as receiver makes Blazor re-render the component
            // after ToggleTwoFactor completes, so the reloaded User shows without an explicit
            // StateHasChanged.
            builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleTwoFactor));
            builder.AddAttribute(33, "class", twoFactorEnabled ? "btn f-sm btn-outline-danger btn-sm" : "btn f-sm btn-outline-success btn-sm");
            builder.AddMarkupContent(34, twoFactorEnabled ? "<i class=\"bi bi-ban\"></i> " : "<i class=\"bi bi-check-circle\"></i> ");
            builder.AddContent(35, twoFactorEnabled
                ? AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Two_Factor_Disable_Label]
                : AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Two_Factor_Enable_Label]);
            builder.CloseElement();

            CloseCard(builder);
        }

        private void BuildEmailCard(RenderTreeBuilder builder)
        {
            OpenCard(builder, AuthorizationLocalizer[AuthorizationResource.User_Email]);
            AddCardValue(builder, User.Email);

            if (AuthorizationSettings.Settings.EnableMobileConfirmation || AuthorizationSettings.Settings.ForceEmailConfirmationOnRegister)
                AddConfirmationStatus(builder, User.Account.EmailConfirmed, User.Email, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Confirm_Email_Btn]);

            builder.CloseElement();

            AddChangeButton<ChangeEmail>(builder, AuthorizationUIResource.Change_Email_Page_Title);
            CloseCard(builder);
        }

        private void BuildMobileCard(RenderTreeBuilder builder)
        {
            // When the mobile is unset, the card shows a localized placeholder instead of the raw
            // value, and no confirmation link is offered, since there is nothing to send a code
            // to.
            var mobileIsEmpty = StringExtensions.IsNullOrEmptyOrWhiteSpace(User.Mobile);

            OpenCard(builder, AuthorizationLocalizer[AuthorizationResource.User_Mobile]);
            AddCardValue(builder, mobileIsEmpty ? AuthorizationUILocalizer[AuthorizationUIResource.Mobile_Not_Set] : User.Mobile);

            if (AuthorizationSettings.Settings.EnableMobileConfirmation && !mobileIsEmpty)
                AddConfirmationStatus(builder, User.Account.MobileConfirmed, User.Mobile, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Confirm_Mobile_Btn]);

            builder.CloseElement();

            AddChangeButton<ChangeMobile>(builder, AuthorizationUIResource.Change_Mobile_Page_Title);
            CloseCard(builder);
        }

        /// <summary>
        /// Opens the column, card, card-body and text-column divs and writes the title heading.
        /// Callers must then add content, close exactly one element, optionally add a button, and
        /// call CloseCard. Its sequence numbers 0 to 9 stay unique only because each caller runs
        /// inside a region.
        /// </summary>
        private static void OpenCard(RenderTreeBuilder builder, string title)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-md-6 col-12 form-group p-2");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card mb-1");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card-body d-flex align-items-center");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "flex-grow-1");
            builder.OpenElement(8, "h5");
            builder.AddContent(9, title);
            builder.CloseElement();
        }

        /// <summary>
        /// Uses sequence numbers 10 to 12, continuing after OpenCard's, so both can share one
        /// region.
        /// </summary>
        private static void AddCardValue(RenderTreeBuilder builder, string value)
        {
            builder.OpenElement(10, "p");
            builder.AddAttribute(11, "class", "mb-0");
            builder.AddContent(12, value);
            builder.CloseElement();
        }

        /// <summary>
        /// Closes the card-body, the card and the column, in that order, matching what OpenCard
        /// left open after the caller closed the text column.
        /// </summary>
        private static void CloseCard(RenderTreeBuilder builder)
        {
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Nested region 40 restarts numbering so both branches can use 0 to 10 without colliding
        /// with the card's frames. A confirmed contact shows a static label, while an unconfirmed
        /// one becomes a link. The link's lambda captures contact, so clicking it sends the code to
        /// the value shown when the card was rendered.
        /// </summary>
        private void AddConfirmationStatus(RenderTreeBuilder builder, bool confirmed, string contact, string confirmLabel)
        {
            builder.OpenRegion(40);
            builder.OpenElement(0, "small");
            builder.AddAttribute(1, "class", "text-muted");
            if (confirmed)
            {
                builder.OpenElement(2, "span");
                builder.AddAttribute(3, "class", "text-success");
                builder.AddMarkupContent(4, "<i class=\"bi bi-check-circle\"></i> ");
                builder.AddContent(5, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Confirmed_Label]);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(6, "a");
                builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SendConfirmationCode(contact)));
                builder.AddAttribute(8, "class", "cursor-pointer text-danger");
                builder.AddMarkupContent(9, "<i class=\"bi bi-exclamation-circle\"></i> ");
                builder.AddContent(10, confirmLabel);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Region 50 scopes sequence numbers as in AddConfirmationStatus. The title key is looked
        /// up when the button is clicked, and the modal opens TComponent with no parameters. The
        /// modal's result is not awaited, so this page reloads its data only on MessageService
        /// messages, not when the modal closes.
        /// </summary>
        private void AddChangeButton<TComponent>(RenderTreeBuilder builder, string titleKey) where TComponent : IComponent
        {
            builder.OpenRegion(50);
            builder.OpenElement(0, "a");
            builder.AddAttribute(1, "class", "btn f-sm btn-outline-warning btn-sm");
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ModalService.Show<TComponent>(AuthorizationUILocalizer[titleKey], new ModalOptions { Class = "blazored-modal width-xs-90 width-md-50" })));
            builder.AddMarkupContent(3, "<i class=\"bi bi-pencil-square\"></i> ");
            builder.AddContent(4, AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Change_Label]);
            builder.CloseElement();
            builder.CloseRegion();
        }

        protected override async Task OnInitializedAsync()
        {
            // Dispose removes this handler, so MessageService stops calling back into the
            // component once it is gone.
            MessageService.OnMessage += HandleReceivedMessage;
            
            // If this await is still pending, Blazor renders once with the empty User and renders
            // again after it completes.
            await GetCurrentUser();
        }

        private async Task GetCurrentUser()
        {
            // On failure the previous User is kept and only an error toast is shown, so a failed
            // reload leaves stale but displayable data.
            var result = await UserService.GetUserById(CurrentUser.GetUserId());

            if (result.IsSuccess)
            {
                User = result.Value;
            }
            else
            {
                result.ShowErrorToast(ToastService);
            }
        }

        private async Task SendConfirmationCode(string contact)
        {
            // Asks for confirmation in an information dialog first; cancelling returns before any
            // code is sent.
            var modalParameters = new ModalParameters();

            // The contact, either an email address or a mobile number, fills the placeholder in
            // the localized message template.
            var message = string.Format(AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Confirm_Email_Message], contact);

            modalParameters.Add("Message", message);

            var formModal = ModalService.Show<InformationDialog>(BlazorServerLocalizer[BlazorServerResource.Information_Dialog_Title], modalParameters, new ModalOptions { Class = "blazored-modal width-xs-90 width-md-50" });

            var modalResult = await formModal.Result;

            if (modalResult.Cancelled) return;
            
            // The dto pairs the user id with the contact, so the code is issued for this user and
            // this specific address or number.
            var result = await OtpService.SendConfirmationOtp(Dtos.Otps.SendOtpDto.Create(User.Id, contact));

            if (!result.IsSuccess)
            {
                result.ShowErrorToast(ToastService);
                return;
            }

            // The EntityId from the OTP result is passed as the token, and returnUrl brings the
            // user back here after verification. Passing true forces a full page load instead of
            // in-app navigation.
            var url = $"/verifyotp?token={result.Value.EntityId}&returnUrl=/user/profile";
            NavigationManager.NavigateTo(url, true);
        }

        private async Task ToggleTwoFactor()
        {
            var modalParameters = new ModalParameters();

            var message = AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Enable_Two_Factor_Message];
            // The dialog text matches the action about to happen: the disable message when
            // two-factor is currently on, and the enable message otherwise.
            if (User.Account.TwoFactorEnabled) message = AuthorizationUILocalizer[AuthorizationUIResource.User_Profile_Disable_Two_Factor_Message];

            modalParameters.Add("Message", message);

            var formModal = ModalService.Show<InformationDialog>(BlazorServerLocalizer[BlazorServerResource.Information_Dialog_Title], modalParameters, new ModalOptions { Class = "blazored-modal width-xs-90 width-md-50" });

            var modalResult = await formModal.Result;

            if (modalResult.Cancelled) return;
            
            // Sends the inverse of the current flag, for example false when TwoFactorEnabled is
            // true. On success the user is reloaded, so the card shows the stored value rather
            // than a locally flipped one.
            var result = await AccountService.SetUserTwoFactor(User.Id, !User.Account.TwoFactorEnabled);

            if (result.IsSuccess)
            {
                await GetCurrentUser();
            }
            else
            {
                result.ShowErrorToast(ToastService);
            }
        }

        /// <summary>
        /// MessageService raises this outside Blazor's event handling, so after reloading the user
        /// it calls StateHasChanged itself. Message keys other than the three change keys are
        /// ignored.
        /// </summary>
        private async void HandleReceivedMessage(string messageKey)
        {
            if(messageKey == Constants.EMAIL_CHANGED || messageKey == Constants.MOBILE_CHANGED || messageKey == Constants.NAME_CHANGED)
            {
                await GetCurrentUser();
                StateHasChanged();
            }
        }

        /// <summary>
        /// Blazor calls this when the component is removed; unsubscribing lets MessageService drop
        /// its reference to this instance.
        /// </summary>
        public void Dispose()
        {
            MessageService.OnMessage -= HandleReceivedMessage;
        }
    }
}
