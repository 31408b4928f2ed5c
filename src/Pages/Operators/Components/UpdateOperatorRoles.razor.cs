/*
 * Edits the role set of the one operator identified by the UserId parameter. Each time parameters
 * are set, it loads that operator's current roles, then all available roles, then copies the
 * current roles into Input.Roles so they start out checked. ToggleRole adds or removes single role
 * names as checkboxes change. HandleUpdateOperatorRoles sends Input with UserId to the operator
 * service and shows the outcome as a toast. A failed operator load shows an error toast and leaves
 * OperatorRoles unchanged.
 */
using SeldeLia.DevKit.Authorization.Dtos.Operators;
using SeldeLia.DevKit.Authorization.Resources;
using SeldeLia.DevKit.Authorization.Services.Account;
using SeldeLia.DevKit.Authorization.Services.Operators;
using SeldeLia.DevKit.Authorization.Services.Otps;
using SeldeLia.DevKit.Authorization.Services.Users;
using SeldeLia.DevKit.Authorization.UI.Resources;
using SeldeLia.DevKit.Web.Blazor.Server.CookieAuthentication;
using SeldeLia.DevKit.Web.Blazor.Server.Resources;
using SeldeLia.DevKit.Web.Blazor.Server.Services;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Web.Blazor.Server.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Primitives;
using System.Collections.Generic;
using System.Linq;
using Blazored.Modal.Services;
using Blazored.Toast.Services;

namespace SeldeLia.DevKit.Authorization.UI.Pages.Operators.Components;

public partial class UpdateOperatorRoles : ComponentBase
{
#nullable disable

    [Inject]
    IRoleAccessorService RoleAccessorService { get; set; }

    [Inject]
    ICurrentUser CurrentUser { get; set; }

    [Inject]
    MessageService MessageService { get; set; }

    [Inject]
    NavigationManager NavigationManager { get; set; }

    [Inject]
    IStringLocalizer<CoreResource> CoreLocalizer { get; set; }

    [Inject]
    IStringLocalizer<BlazorServerResource> BlazorServerLocalizer { get; set; }

    [Inject]
    IStringLocalizer<AuthorizationResource> AuthorizationLocalizer { get; set; }

    [Inject]
    IStringLocalizer<AuthorizationUIResource> AuthorizationUILocalizer { get; set; }

    [Inject]
    IOperatorService OperatorService { get; set; }

    [Inject]
    IAccountService AccountService { get; set; }

    [Inject]
    IOtpService OtpService { get; set; }

    [Inject]
    IUserService UserService { get; set; }

    [Inject]
    IModalService ModalService { get; set; }

    [Inject]
    IToastService ToastService { get; set; }

    [Inject]
    ICookieAuthenticationService CookieAuthenticationService { get; set; }

    /// <summary>
    /// Empty until GetAllRoles runs, so a render before loading finishes sees no roles rather than
    /// null.
    /// </summary>
    private IEnumerable<GetRoleContractDto> AllRoles = new List<GetRoleContractDto>();
    private UpdateOperatorRolesDto Input = new UpdateOperatorRolesDto();
    [Parameter]
    public string UserId { get; set; }
    /// <summary>
    /// Null until a load succeeds; PreselectOperatorRoles checks this to skip copying when nothing
    /// was loaded.
    /// </summary>
    private IEnumerable<string> OperatorRoles { get; set; }

    protected override async Task OnParametersSetAsync()
    {
        await GetOperatorRoles();
        await GetAllRoles();
        // Must run after GetOperatorRoles, because it copies the roles that call loaded.
        PreselectOperatorRoles();
    }

    private async Task GetOperatorRoles()
    {
        // UserId must already be set by the parent when the parameters are set.
        var result = await OperatorService.GetOperator(UserId);
        if (result.IsSuccess)
        {
            OperatorRoles = result.Value.Roles;
        }
        else
        {
            result.ShowErrorToast(ToastService);
        }
    }

    private async Task GetAllRoles()
    {
        AllRoles = await RoleAccessorService.GetRoles();
    }

    private void PreselectOperatorRoles()
    {
        if (OperatorRoles is not null)
        {
            // ToList builds a separate list, so toggling checkboxes changes Input.Roles without
            // altering OperatorRoles.
            Input.Roles = OperatorRoles.ToList();
        }
    }

    private void ToggleRole(string roleSystemName, object isChecked)
    {
        // isChecked must be a boxed bool; any other value makes this cast throw
        // InvalidCastException.
        bool isCheckedValue = (bool)isChecked;

        // The Contains checks keep each role name at most once and make repeated events harmless.
        // For example, checking an already selected role adds nothing, and unchecking an absent
        // one removes nothing.
        if (isCheckedValue && !Input.Roles.Contains(roleSystemName))
        {
            Input.Roles.Add(roleSystemName);
        }
        else if (!isCheckedValue && Input.Roles.Contains(roleSystemName))
        {
            Input.Roles.Remove(roleSystemName);
        }
    }

    /// <summary>
    /// Sends the whole edited role list for UserId rather than individual changes. Success or
    /// failure is shown as a toast built from the returned result.
    /// </summary>
    private async Task HandleUpdateOperatorRoles()
    {
        (await OperatorService.UpdateRoles(UserId, Input))
            .ShowToast(ToastService);
    }
}
