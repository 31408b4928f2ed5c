/*
 * Lists users page by page, with a search form above the list and a pager below it.
 * SearchUsersInputDto holds the current criteria and page number. OnSearchChanged replaces it with
 * the form's object, while OnPageChanged sets only its PageNumber. Both handlers then call
 * GetUsers, which stores the service's result in SearchUsersOutputDto for the list and the pager
 * to render. The component also subscribes to MessageService when initialized and reloads when a
 * user-registered message arrives; Dispose removes that subscription.
 */
using SeldeLia.DevKit.Authorization.Dtos.Users;
using SeldeLia.DevKit.Authorization.Resources;
using SeldeLia.DevKit.Authorization.Services.Account;
using SeldeLia.DevKit.Authorization.Services.Otps;
using SeldeLia.DevKit.Authorization.Services.Roles;
using SeldeLia.DevKit.Authorization.Services.Users;
using SeldeLia.DevKit.Authorization.UI.Pages.Authorization.Users.Components;
using SeldeLia.DevKit.Authorization.UI.Helpers;
using SeldeLia.DevKit.Authorization.UI.Resources;
using SeldeLia.DevKit.Web.Blazor.Server;
using SeldeLia.DevKit.Web.Blazor.Server.Components;
using SeldeLia.DevKit.Web.Blazor.Server.CookieAuthentication;
using SeldeLia.DevKit.Web.Blazor.Server.Extensions;
using SeldeLia.DevKit.Web.Blazor.Server.Resources;
using SeldeLia.DevKit.Web.Blazor.Server.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Application.Dtos;

namespace SeldeLia.DevKit.Authorization.UI.Pages.Authorization.Users;

[Authorize, Authorize(Policy = "AdminRole")]
[Route("/users")]
public class Index : ComponentBase, IDisposable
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
    private IRoleService RoleService { get; set; }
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
    /// Shared by both change handlers and the pager, and sent unchanged to SearchUsers on each
    /// load.
    /// </summary>
    private SearchUsersInputDto SearchUsersInputDto = new SearchUsersInputDto();
    /// <summary>
    /// Starts as a fresh object, so the first render, made before the initial search returns, has
    /// an object to read Items and TotalRecords from.
    /// </summary>
    private SearchOutputDto<GetUserDto> SearchUsersOutputDto = new SearchOutputDto<GetUserDto>();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        RenderFragment titleContent = titleBuilder =>
        {
            titleBuilder.AddContent(2, AuthorizationUILocalizer[AuthorizationUIResource.Users_Index_Page_Title]);
        };
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", titleContent);
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");

        builder.OpenComponent<SearchUsers>(4);
        builder.AddComponentParameter(5, "SearchChangedCallback", EventCallback.Factory.Create<SearchUsersInputDto>(this, OnSearchChanged));
        builder.CloseComponent();
        builder.AddMarkupContent(6, "\r\n\r\n");

        builder.OpenComponent<Components.Users>(7);
        builder.AddComponentParameter(8, "Model", SearchUsersOutputDto.Items);
        builder.CloseComponent();
        builder.AddMarkupContent(9, "\r\n\r\n");

        // CurrentPage and RecordsPerPage come from the input DTO, but TotalRecords comes from the
        // last successful result. After a failed load, the pager keeps the old total while showing
        // the new page number.
        builder.OpenComponent<Pagination>(10);
        builder.AddComponentParameter(11, "RecordsPerPage", SearchUsersInputDto.RecordsPerPage);
        builder.AddComponentParameter(12, "TotalRecords", SearchUsersOutputDto.TotalRecords);
        builder.AddComponentParameter(13, "CurrentPage", SearchUsersInputDto.PageNumber);
        builder.AddComponentParameter(14, "PageChangedCallback", EventCallback.Factory.Create<int>(this, OnPageChanged));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // Subscribed before the first load. Dispose must detach this same handler, or the service
        // keeps a reference to the component and keeps calling it after it leaves the page.
        MessageService.OnMessage += HandleReceivedMessage;
        await GetUsers();
    }

    private async Task GetUsers()
    {
        var result = await UserService.SearchUsers(SearchUsersInputDto);
        if (result.IsSuccess)
            SearchUsersOutputDto = result.Value;
        else
            result.ShowErrorToast(ToastService);
    }

    /// <summary>
    /// Only the page number changes; the other criteria stay as they were.
    /// </summary>
    private async Task OnPageChanged(int pageNumber)
    {
        SearchUsersInputDto.PageNumber = pageNumber;
        await GetUsers();
    }

    /// <summary>
    /// The whole object is swapped, so the next request uses whatever page number the form's object
    /// carries.
    /// </summary>
    private async Task OnSearchChanged(SearchUsersInputDto searchUsersInputDto)
    {
        SearchUsersInputDto = searchUsersInputDto;
        await GetUsers();
    }

    /// <summary>
    /// MessageService raises this outside Blazor's event handling. The reload and the render
    /// therefore go through InvokeAsync to run on the component's dispatcher. StateHasChanged is
    /// needed because nothing else triggers a render here. Other message keys are ignored.
    /// </summary>
    private async void HandleReceivedMessage(string messageKey)
    {
        if (messageKey == AuthorizationMessageKeys.USER_REGISTERED)
        {
            await InvokeAsync(GetUsers);
            await InvokeAsync(StateHasChanged);
        }
    }

    public void Dispose()
    {
        MessageService.OnMessage -= HandleReceivedMessage;
    }
}
