/*
 * Provides a user search filter that loads every role once when the component initializes. On
 * search, it hands its filter object to the parent through a callback. The component runs no query
 * itself: whoever binds SearchChangedCallback decides what to do with the filters. If loading
 * roles fails, an error toast is shown and the role list stays empty.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using SeldeLia.DevKit.Authorization.Dtos.Roles;
using SeldeLia.DevKit.Authorization.Dtos.Users;
using SeldeLia.DevKit.Authorization.Resources;
using SeldeLia.DevKit.Authorization.Services.Account;
using SeldeLia.DevKit.Authorization.Services.Otps;
using SeldeLia.DevKit.Authorization.Services.Roles;
using SeldeLia.DevKit.Authorization.Services.Users;
using SeldeLia.DevKit.Authorization.UI.Resources;
using SeldeLia.DevKit.Core.Helpers;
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
public partial class SearchUsers
{
    #region Properties

    /// <summary>
    /// Raised by HandleSearchUsers with the component's filter object after its page number is
    /// reset. If the parent binds no handler, InvokeAsync completes without doing anything.
    /// </summary>
    [Parameter] public EventCallback<SearchUsersInputDto> SearchChangedCallback { get; set; }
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
    /// Starts as an empty list so the role list is never null before GetAllRoles finishes, and it
    /// stays empty if loading fails.
    /// </summary>
    IEnumerable<GetRoleDto> AllRoles = new List<GetRoleDto>();

    /// <summary>
    /// Kept for the component's lifetime and reused for every search, so filters persist between
    /// searches. HandleSearchUsers overwrites only PageNumber.
    /// </summary>
    SearchUsersInputDto SearchUsersInputDto = new();

    #endregion

    protected override async Task OnInitializedAsync()
    {
        await GetAllRoles();
    }

    private async Task HandleSearchUsers()
    {
        // A new search restarts from the first page. For example, a user on page 3 of earlier
        // results who changes filters would otherwise ask for page 3 of the new results.
        SearchUsersInputDto.PageNumber = 1;
        await SearchChangedCallback.InvokeAsync(SearchUsersInputDto);
    }

    /// <summary>
    /// Only a successful result replaces AllRoles. On failure the previous list is kept, an error
    /// toast is shown, and nothing is thrown or retried.
    /// </summary>
    private async Task GetAllRoles()
    {
        // Try to get all roles
        var result = await RoleService.GetRoles();

        if (result.IsSuccess)
        {
            AllRoles = result.Value;
        }
        else
        {
            result.ShowErrorToast(ToastService);
        }
    }
}
