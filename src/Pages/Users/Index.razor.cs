/*
 * Code-behind for a paged, searchable user list limited to the "Users" policy. After the first
 * render it loads users through IUserService with the shared search input. Page and search changes
 * update that input, show the loading state and reload. A failed search shows an error toast and
 * leaves the previous results in place.
 */
using Blazored.Toast.Services;
using SeldeLia.DevKit.Authorization.Dtos.Users;
using SeldeLia.DevKit.Authorization.Services.Users;
using SeldeLia.DevKit.Authorization.UI.Resources;
using SeldeLia.DevKit.Authorization.UI.Pages.Users.Components;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Web.Blazor.Server.Components;
using SeldeLia.DevKit.Web.Blazor.Server.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace SeldeLia.DevKit.Authorization.UI.Pages.Users
{
    [Authorize("Users")]
    public partial class Index
    {
        [Inject]
        private IUserService UserService { get; set; }

        [Inject]
        private IToastService ToastService { get; set; }

        [Inject]
        private IStringLocalizer<AuthorizationUIResource> AuthorizationUILocalizer { get; set; }

        /// <summary>
        /// OnPageChanged edits PageNumber on this object in place, while OnSearchChanged replaces
        /// the whole object, so after a search the page number comes from the new input.
        /// </summary>
        private SearchUsersInputDto SearchUsersInputDto = new SearchUsersInputDto();

        private SearchOutputDto<GetUserDto> SearchUsersOutputDto = new SearchOutputDto<GetUserDto>();

        private bool IsLoading = true;

        /// <summary>
        /// Loading here rather than during initialization lets the page render once with IsLoading
        /// true before the search runs; later renders skip the load.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await GetUsers();
            }
        }

        private async Task GetUsers()
        {
            var searchOutputDtoResult = await UserService.SearchUsers(SearchUsersInputDto);

            if (searchOutputDtoResult.IsSuccess)
            {
                SearchUsersOutputDto = searchOutputDtoResult.Value;
            }
            else
            {
                searchOutputDtoResult.ShowErrorToast(ToastService);
            }

            // Cleared on success and on failure alike, so the loading state never sticks after an
            // error.
            IsLoading = false;

            StateHasChanged();
        }

        private async Task OnPageChanged(int pageNumber)
        {
            IsLoading = true;

            // Rendering before the awaited search makes the loading indicator appear while it
            // runs.
            StateHasChanged();

            SearchUsersInputDto.PageNumber = pageNumber;

            await GetUsers();
        }

        private async Task OnSearchChanged(SearchUsersInputDto searchUsersInputDto)
        {
            IsLoading = true;

            StateHasChanged();

            SearchUsersInputDto = searchUsersInputDto;

            await GetUsers();
        }
    }
}
