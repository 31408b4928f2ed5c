/*
 * Code-behind for a user details page limited to the "Users" authorization policy; it holds the
 * user id parameter and injects the current-user service and two localizers for its markup.
 */
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Authorization.UI.Resources;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace SeldeLia.DevKit.Authorization.UI.Pages.Users
{
    [Authorize("Users")]
    public partial class Details
    {
        /// <summary>
        /// Set by Blazor as a component parameter; nothing here checks it for null or empty.
        /// </summary>
        [Parameter]
        public string UserId { get; set; }

        [Inject]
        private ICurrentUser CurrentUser { get; set; }

        [Inject]
        private IStringLocalizer<AuthorizationUIResource> AuthorizationUILocalizer { get; set; }

        [Inject]
        private IStringLocalizer<CoreResource> CoreLocalizer { get; set; }
    }
}
