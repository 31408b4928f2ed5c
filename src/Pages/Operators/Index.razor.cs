/*
 * Code-behind for the operator list page. It loads on start and reloads through one shared input
 * object whenever the page number or the search changes. A failed search shows a toast. It listens
 * to MessageService and reloads when an operator-registered message arrives. Dispose removes that
 * handler so the service stops calling a closed page.
 */
using Blazored.Toast.Services;
using SeldeLia.DevKit.Authorization.Dtos.Operators;
using SeldeLia.DevKit.Authorization.Dtos.Users;
using SeldeLia.DevKit.Authorization.Services.Operators;
using SeldeLia.DevKit.Authorization.UI.Helpers;
using SeldeLia.DevKit.Authorization.UI.Resources;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Web.Blazor.Server.Extensions;
using SeldeLia.DevKit.Web.Blazor.Server.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace SeldeLia.DevKit.Authorization.UI.Pages.Operators
{
    [Authorize("Operators")]
    public partial class Index : IDisposable
    {
        [Inject]
        private IOperatorService OperatorService { get; set; }

        [Inject]
        private IToastService ToastService { get; set; }

        [Inject]
        private MessageService MessageService { get; set; }

        [Inject]
        private IStringLocalizer<AuthorizationUIResource> AuthorizationUILocalizer { get; set; }

        private SearchOperatorsInputDto SearchOperatorsInputDto = new SearchOperatorsInputDto();

        private SearchOutputDto<GetUserDto> SearchOperatorsOutputDto = new SearchOutputDto<GetUserDto>();

        /// <summary>
        /// True only until the first search returns, since later reloads never set it back.
        /// </summary>
        private bool IsLoading = true;

        protected override async Task OnInitializedAsync()
        {
            // The register dialog publishes its message in this circuit; the list reloads on it.
            MessageService.OnMessage += HandleReceivedMessage;

            await GetOperators();
        }

        private async Task GetOperators()
        {
            var result = await OperatorService.SearchOperators(SearchOperatorsInputDto);

            if (result.IsSuccess)
                SearchOperatorsOutputDto = result.Value;
            else
                result.ShowErrorToast(ToastService);

            IsLoading = false;
        }

        private async Task OnPageChanged(int pageNumber)
        {
            // Only the page number changes; the term, role and dates stay as last searched.
            SearchOperatorsInputDto.PageNumber = pageNumber;

            await GetOperators();
        }

        private async Task OnSearchChanged(SearchOperatorsInputDto searchOperatorsInputDto)
        {
            // The whole input is replaced, so the page number is whatever the new object holds.
            SearchOperatorsInputDto = searchOperatorsInputDto;

            await GetOperators();
        }

        /// <summary>
        /// Declared async void so it can be attached to OnMessage. InvokeAsync runs the reload and
        /// the re-render on the component's dispatcher. StateHasChanged is called because no UI
        /// event started this reload.
        /// </summary>
        private async void HandleReceivedMessage(string messageKey)
        {
            if (messageKey == Constants.OPERATOR_REGISTERED)
            {
                await InvokeAsync(GetOperators);
                await InvokeAsync(StateHasChanged);
            }
        }

        public void Dispose()
        {
            MessageService.OnMessage -= HandleReceivedMessage;
        }
    }
}
