/*
 * Code-behind for the operator details page. It is open only under the Operators policy and takes
 * the user id as a component parameter, with a localizer for its texts.
 */
using SeldeLia.DevKit.Authorization.UI.Resources;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace SeldeLia.DevKit.Authorization.UI.Pages.Operators
{
    [Authorize("Operators")]
    public partial class Details
    {
        [Parameter]
        public string UserId { get; set; }

        [Inject]
        private IStringLocalizer<AuthorizationUIResource> AuthorizationUILocalizer { get; set; }
    }
}
