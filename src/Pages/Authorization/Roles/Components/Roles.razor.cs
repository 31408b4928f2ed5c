/*
 * Renders a list of roles as a clickable table and opens an edit modal for the clicked row. The
 * parent supplies Model. BuildRenderTree writes a five-column header, then either a single
 * placeholder row when Model is null or empty, or one row per role with a running row number. Each
 * row's click handler passes that role's Id to ShowRoleUpdateModal, which shows UpdateRole through
 * the modal service and hands it the Id as a parameter. Nothing is loaded or cached here; the
 * table reflects whatever Model holds at each render.
 */
using System.Collections.Generic;
using System.Linq;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using SeldeLia.DevKit.Authorization.Dtos.Roles;
using SeldeLia.DevKit.Authorization.Resources;
using SeldeLia.DevKit.Authorization.Services.Account;
using SeldeLia.DevKit.Authorization.Services.Otps;
using SeldeLia.DevKit.Authorization.Services.Roles;
using SeldeLia.DevKit.Authorization.Services.Users;
using SeldeLia.DevKit.Authorization.UI.Resources;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Web.Blazor.Server.CookieAuthentication;
using SeldeLia.DevKit.Web.Blazor.Server.Resources;
using SeldeLia.DevKit.Web.Blazor.Server.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace SeldeLia.DevKit.Authorization.UI.Pages.Authorization.Roles.Components;

[Authorize]
public class Roles : ComponentBase
{
    // Inject
    [Inject] MessageService MessageService { get; set; } = null!;
    [Inject] NavigationManager NavigationManager { get; set; } = null!;
    [Inject] IStringLocalizer<CoreResource> CoreLocalizer { get; set; } = null!;
    [Inject] IStringLocalizer<BlazorServerResource> BlazorServerLocalizer { get; set; } = null!;
    [Inject] IStringLocalizer<AuthorizationResource> AuthorizationLocalizer { get; set; } = null!;
    [Inject] IStringLocalizer<AuthorizationUIResource> AuthorizationUILocalizer { get; set; } = null!;
    [Inject] IRoleService RoleService { get; set; } = null!;
    [Inject] IAccountService AccountService { get; set; } = null!;
    [Inject] IOtpService OtpService { get; set; } = null!;
    [Inject] IUserService UserService { get; set; } = null!;
    [Inject] IModalService ModalService { get; set; } = null!;
    [Inject] IToastService ToastService { get; set; } = null!;
    [Inject] ICookieAuthenticationService CookieAuthenticationService { get; set; } = null!;


    /// <summary>
    /// Set by the parent. The render code treats a null value the same as an empty sequence.
    /// </summary>
    [Parameter] public IEnumerable<GetRoleDto> Model { get; set; } = null!;


    /// <summary>
    /// Opens UpdateRole in a Blazored modal with a localized title. The parameter key must match
    /// UpdateRole's RoleId property name exactly, because the modal passes component parameters by
    /// name; any other key would not reach RoleId.
    /// </summary>
    private void ShowRoleUpdateModal(string roleId)
    {
        var parameters = new ModalParameters();
        parameters.Add("RoleId", roleId);

        var options = new ModalOptions()
        {
            Class = "blazored-modal width-xs-90 width-md-50"
        };

        ModalService.Show<UpdateRole>(AuthorizationUILocalizer[AuthorizationUIResource.Role_Update_Page_Title], parameters, options);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "table-responsive text-nowrap");
        builder.OpenElement(2, "table");
        builder.AddAttribute(3, "class", "table table-hover mt-3");

        builder.OpenElement(4, "thead");
        builder.OpenElement(5, "tr");
        builder.AddAttribute(6, "class", "f-sm");
        // The first header cell is left blank so it sits above each row's arrow icon column.
        builder.AddMarkupContent(7, "<th scope=\"col\"></th>\r\n                ");
        builder.OpenElement(8, "th");
        builder.AddAttribute(9, "scope", "col");
        builder.AddContent(10, CoreLocalizer[CoreResource.Row_Number].Value);
        builder.CloseElement();
        builder.AddMarkupContent(11, "\r\n                ");
        builder.OpenElement(12, "th");
        builder.AddAttribute(13, "scope", "col");
        builder.AddContent(14, AuthorizationLocalizer[AuthorizationResource.Role_Name].Value);
        builder.CloseElement();
        builder.AddMarkupContent(15, "\r\n                ");
        builder.OpenElement(16, "th");
        builder.AddAttribute(17, "scope", "col");
        builder.AddContent(18, AuthorizationLocalizer[AuthorizationResource.Role_Users_Count].Value);
        builder.CloseElement();
        builder.AddMarkupContent(19, "\r\n                ");
        builder.OpenElement(20, "th");
        builder.AddAttribute(21, "scope", "col");
        builder.AddContent(22, CoreLocalizer[CoreResource.CreateDateTime].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(23, "\r\n        ");

        builder.OpenElement(24, "tbody");
        // In the empty case, one cell spans all five header columns and shows the no-items text,
        // so the table keeps its layout.
        if (Model == null || !Model.Any())
        {
            builder.OpenElement(25, "tr");
            builder.OpenElement(26, "td");
            builder.AddAttribute(27, "colspan", "5");
            builder.AddAttribute(28, "class", "text-center text-muted py-5");
            builder.AddContent(29, CoreLocalizer[CoreResource.No_Items_Found].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            // The counter starts at zero and is pre-incremented for each row. The first role
            // therefore shows 1 and the third shows 3, whatever their Ids are.
            var rowNumber = 0;
            foreach (var item in Model)
            {
                // Sequence numbers 30 to 45 repeat for every role, as Blazor expects for loop
                // bodies. Without a key, rows are matched by position between renders.
                builder.OpenElement(30, "tr");
                builder.AddAttribute(31, "class", "f-sm cursor-pointer");
                // The lambda captures the loop variable item. C# gives each foreach iteration a
                // fresh variable, so each row opens its own role rather than the last one in
                // Model.
                builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowRoleUpdateModal(item.Id)));
                builder.AddMarkupContent(33, "<td><span><i class=\"bi bi-box-arrow-right text-primary\"></i></span></td>\r\n                        ");
                builder.OpenElement(34, "td");
                builder.AddContent(35, ++rowNumber);
                builder.CloseElement();
                builder.AddMarkupContent(36, "\r\n                        ");
                builder.OpenElement(37, "td");
                builder.AddContent(38, item.Name);
                builder.CloseElement();
                builder.AddMarkupContent(39, "\r\n                        ");
                builder.OpenElement(40, "td");
                builder.AddContent(41, item.UsersCount);
                builder.CloseElement();
                builder.AddMarkupContent(42, "\r\n                        ");
                builder.OpenElement(43, "td");
                builder.AddAttribute(44, "class", "f-xs");
                builder.AddContent(45, item.CreationTime.FullDateLongTime);
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }
}
