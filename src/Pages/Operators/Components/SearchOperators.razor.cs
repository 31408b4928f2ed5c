/*
 * Holds the search criteria for an operator list and passes them to the parent component, which
 * performs the search. On initialization it fetches the available roles once into AllRoles. The
 * criteria object lives for the component's lifetime. Each time a search is triggered, that same
 * object has its page number reset to 1 and is handed to the parent through SearchChangedCallback.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using SeldeLia.DevKit.Authorization.Dtos.Operators;
using SeldeLia.DevKit.Authorization.Resources;
using SeldeLia.DevKit.Authorization.Services.Account;
using SeldeLia.DevKit.Authorization.Services.Otps;
using SeldeLia.DevKit.Authorization.Services.Operators;
using SeldeLia.DevKit.Authorization.Services.Users;
using SeldeLia.DevKit.Authorization.UI.Pages.Operators.Modals;
using SeldeLia.DevKit.Authorization.UI.Resources;
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Web.Blazor.Server.Extensions;
using SeldeLia.DevKit.Web.Blazor.Server.Resources;
using SeldeLia.DevKit.Web.Blazor.Server.CookieAuthentication;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.Collections.Generic;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Web.Blazor.Server.Services;

namespace SeldeLia.DevKit.Authorization.UI.Pages.Operators.Components;

public partial class SearchOperators: ComponentBase
{
#nullable disable
    [Inject]
    IRoleAccessorService RoleAccessorService { get; set; }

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
    Blazored.Toast.Services.IToastService ToastService { get; set; }

    [Inject]
    ICookieAuthenticationService CookieAuthenticationService { get; set; }

    [Parameter]
    public EventCallback<SearchOperatorsInputDto> SearchChangedCallback { get; set; }

    /// <summary>
    /// Starts as an empty list, so it is never null before GetAllRoles completes during
    /// initialization.
    /// </summary>
    private IEnumerable<GetRoleContractDto> AllRoles = new List<GetRoleContractDto>();
    /// <summary>
    /// One criteria instance for the component's whole life; the same instance is passed on every
    /// search.
    /// </summary>
    private SearchOperatorsInputDto SearchOperatorsInputDto = new SearchOperatorsInputDto();

    protected override async Task OnInitializedAsync()
    {
        await GetAllRoles();
    }

    private async Task HandleSearchOperators()
    {
        // Any new search restarts at the first page, so a page number left over from earlier
        // paging cannot point past the new results.
        SearchOperatorsInputDto.PageNumber = 1;
        // If the parent bound no callback, InvokeAsync completes without doing anything.
        await SearchChangedCallback.InvokeAsync(SearchOperatorsInputDto);
    }

    private async Task GetAllRoles()
    {
        // Replaces the empty default list with whatever the role accessor service returns.
        AllRoles = await RoleAccessorService.GetRoles();
    }
}
