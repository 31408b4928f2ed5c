/*
 * Renders a search bar for the user list and reports each submitted search to the parent
 * component. All inputs edit one SearchUsersInputDto: a free-text term, an optional user filter, a
 * sort order, and a from/to date pair kept in a collapsible extra-filters panel. Submitting the
 * form calls HandleSearchUsers, which moves the search back to page 1 and passes the DTO through
 * SearchChangedCallback. The component runs no query itself; the parent decides what to do with
 * the criteria. No validator is attached, so every submit reaches the callback.
 */
using System.Linq.Expressions;
using SeldeLia.DevKit.Authorization.Dtos.Account;
using SeldeLia.DevKit.Authorization.Dtos.Users;
using SeldeLia.DevKit.Authorization.Helpers;
using SeldeLia.DevKit.Authorization.Resources;
using SeldeLia.DevKit.Authorization.Services.Account;
using SeldeLia.DevKit.Authorization.Services.Operators;
using SeldeLia.DevKit.Authorization.Services.Otps;
using SeldeLia.DevKit.Authorization.Services.Users;
using SeldeLia.DevKit.Authorization.UI.Resources;
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Web.Blazor.Server.CookieAuthentication;
using SeldeLia.DevKit.Web.Blazor.Server.Resources;
using SeldeLia.DevKit.Web.Blazor.Server.Services;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace SeldeLia.DevKit.Authorization.UI.Pages.Users.Components;

public class SearchUsers : ComponentBase
{
    /// <summary>
    /// Set by the parent to receive the search criteria; if the parent binds nothing, invoking it
    /// completes without doing anything.
    /// </summary>
    [Parameter]
    public EventCallback<SearchUsersInputDto> SearchChangedCallback { get; set; }
    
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

    /// <summary>
    /// Holds all search criteria across renders; the inputs write into it, and HandleSearchUsers
    /// overwrites PageNumber before sending it on.
    /// </summary>
    private SearchUsersInputDto SearchUsersInputDto = new();

    /// <summary>
    /// Sequence numbers are fixed per source position so the renderer can diff renders; the numbers
    /// inside the enum loops repeat on every iteration, which is allowed because they mark one
    /// position in the code. Open and Close calls must stay paired in nesting order.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EditForm>(0);
        builder.AddComponentParameter(1, "Model", SearchUsersInputDto);
        // OnSubmit, unlike OnValidSubmit, calls the handler on every submit without running
        // validation, so empty terms or a From date later than the To date reach the parent
        // unchanged.
        builder.AddComponentParameter(2, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, HandleSearchUsers));
        // class is forwarded to the rendered form element, which makes the form itself the
        // Bootstrap row that the column divs sit in.
        builder.AddComponentParameter(3, "class", "row gy-2 gx-3 align-items-center");
        builder.AddAttribute(4, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
        {
            formBuilder.OpenElement(5, "div");
            formBuilder.AddAttribute(6, "class", "col-6 col-sm-3");
            formBuilder.OpenComponent<InputText>(7);
            formBuilder.AddComponentParameter(8, "placeholder", "...");
            formBuilder.AddComponentParameter(9, "class", "form-control f-sm");
            formBuilder.AddComponentParameter(10, "Value", SearchUsersInputDto.Term);
            formBuilder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SearchUsersInputDto.Term = value));
            // ValueExpression ties the input to the Term field of the EditContext; InputText
            // requires it.
            formBuilder.AddComponentParameter(12, "ValueExpression", (Expression<Func<string>>)(() => SearchUsersInputDto.Term));
            formBuilder.CloseComponent();
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(13, "\r\n\r\n    ");

            formBuilder.OpenElement(14, "div");
            formBuilder.AddAttribute(15, "class", "col-6 col-sm-3");
            // Nullable so that "no filter" can be chosen: the first option below has an empty
            // value, which InputSelect converts to null for a nullable type.
            formBuilder.OpenComponent<InputSelect<UserFilter?>>(16);
            formBuilder.AddComponentParameter(17, "class", "form-control f-sm form-select");
            formBuilder.AddComponentParameter(18, "Value", SearchUsersInputDto.Filter);
            formBuilder.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<UserFilter?>(this, value => SearchUsersInputDto.Filter = value));
            formBuilder.AddComponentParameter(20, "ValueExpression", (Expression<Func<UserFilter?>>)(() => SearchUsersInputDto.Filter));
            formBuilder.AddComponentParameter(21, "ChildContent", (RenderFragment)(optionsBuilder =>
            {
                optionsBuilder.OpenElement(22, "option");
                // value with no content renders an empty value attribute, and selected marks this
                // option as the initial choice in the markup.
                optionsBuilder.AddAttribute(23, "value");
                optionsBuilder.AddAttribute(24, "selected");
                optionsBuilder.AddContent(25, AuthorizationUILocalizer[AuthorizationUIResource.All_UserFilters].Value);
                optionsBuilder.CloseElement();
                // One option per UserFilter member; the enum value becomes the option's value
                // through its string form, which InputSelect parses back into UserFilter when
                // chosen, while the visible label comes from
                // DataAnnotationExtension.GetEnumDisplayName.
                foreach (Enum filter in Enum.GetValues(typeof(UserFilter)))
                {
                    optionsBuilder.OpenElement(26, "option");
                    optionsBuilder.AddAttribute(27, "value", filter);
                    optionsBuilder.AddContent(28, DataAnnotationExtension.GetEnumDisplayName(filter));
                    optionsBuilder.CloseElement();
                }
            }));
            formBuilder.CloseComponent();
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(29, "\r\n\r\n    ");

            formBuilder.OpenElement(30, "div");
            formBuilder.AddAttribute(31, "class", "col-6 col-sm-3");
            // SortOrder is not nullable and gets no empty option, so a sort order is always
            // submitted.
            formBuilder.OpenComponent<InputSelect<SortOrder>>(32);
            formBuilder.AddComponentParameter(33, "class", "form-control f-sm form-select");
            formBuilder.AddComponentParameter(34, "Value", SearchUsersInputDto.SortOrder);
            formBuilder.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<SortOrder>(this, value => SearchUsersInputDto.SortOrder = value));
            formBuilder.AddComponentParameter(36, "ValueExpression", (Expression<Func<SortOrder>>)(() => SearchUsersInputDto.SortOrder));
            formBuilder.AddComponentParameter(37, "ChildContent", (RenderFragment)(optionsBuilder =>
            {
                // One option per SortOrder member, valued and labelled the same way as the filter
                // options.
                foreach (Enum order in Enum.GetValues(typeof(SortOrder)))
                {
                    optionsBuilder.OpenElement(38, "option");
                    optionsBuilder.AddAttribute(39, "value", order);
                    optionsBuilder.AddContent(40, DataAnnotationExtension.GetEnumDisplayName(order));
                    optionsBuilder.CloseElement();
                }
            }));
            formBuilder.CloseComponent();
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(41, "\r\n\r\n    ");

            formBuilder.OpenElement(42, "div");
            formBuilder.AddAttribute(43, "class", "col-6 col-sm-3 d-flex align-items-center");
            formBuilder.OpenElement(44, "button");
            formBuilder.AddAttribute(45, "type", "submit");
            formBuilder.AddAttribute(46, "class", "btn f-sm btn-primary me-2 w-100");
            formBuilder.AddContent(47, CoreLocalizer[CoreResource.Search].Value);
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(48, "\r\n\r\n        ");
            // Bootstrap's collapse toggle for the more-filters panel below; it is static markup,
            // so opening and closing happen in the browser without re-rendering this component.
            formBuilder.AddMarkupContent(49, "<a class=\"btn f-sm btn-outline-dark me-2\" data-bs-toggle=\"collapse\" href=\"#more-filters\" role=\"button\" aria-expanded=\"false\" aria-controls=\"more-filters\"><i class=\"bi bi-filter\"></i></a>");
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(50, "\r\n\r\n    ");

            // The date inputs stay bound while this panel is collapsed, so dates set earlier are
            // still submitted after the panel is hidden.
            formBuilder.OpenElement(51, "div");
            formBuilder.AddAttribute(52, "class", "collapse container mb-1 mt-2");
            formBuilder.AddAttribute(53, "id", "more-filters");
            formBuilder.OpenElement(54, "div");
            formBuilder.AddAttribute(55, "class", "row");

            formBuilder.OpenElement(56, "div");
            formBuilder.AddAttribute(57, "class", "col-6 col-sm-3");
            formBuilder.OpenElement(58, "label");
            formBuilder.AddAttribute(59, "class", "f-sm text-secondary");
            formBuilder.AddContent(60, CoreLocalizer[CoreResource.From_Date].Value);
            formBuilder.AddMarkupContent(61, ":\r\n                ");
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(62, "\r\n                ");
            // Nullable DateTime lets the From date stay empty; clearing the field leaves
            // FromDateTime null.
            formBuilder.OpenComponent<InputDate<DateTime?>>(63);
            formBuilder.AddComponentParameter(64, "class", "form-control f-sm");
            formBuilder.AddComponentParameter(65, "Value", SearchUsersInputDto.FromDateTime);
            formBuilder.AddComponentParameter(66, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => SearchUsersInputDto.FromDateTime = value));
            formBuilder.AddComponentParameter(67, "ValueExpression", (Expression<Func<DateTime?>>)(() => SearchUsersInputDto.FromDateTime));
            formBuilder.CloseComponent();
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(68, "\r\n\r\n            ");

            formBuilder.OpenElement(69, "div");
            formBuilder.AddAttribute(70, "class", "col-6 col-sm-3");
            formBuilder.OpenElement(71, "label");
            formBuilder.AddAttribute(72, "class", "f-sm text-secondary");
            formBuilder.AddContent(73, CoreLocalizer[CoreResource.To_Date].Value);
            formBuilder.AddMarkupContent(74, ":\r\n                ");
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(75, "\r\n                ");
            // Same as the From date, bound to ToDateTime.
            formBuilder.OpenComponent<InputDate<DateTime?>>(76);
            formBuilder.AddComponentParameter(77, "class", "form-control f-sm");
            formBuilder.AddComponentParameter(78, "Value", SearchUsersInputDto.ToDateTime);
            formBuilder.AddComponentParameter(79, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => SearchUsersInputDto.ToDateTime = value));
            formBuilder.AddComponentParameter(80, "ValueExpression", (Expression<Func<DateTime?>>)(() => SearchUsersInputDto.ToDateTime));
            formBuilder.CloseComponent();
            formBuilder.CloseElement();

            formBuilder.CloseElement();
            formBuilder.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// PageNumber is reset to 1 before notifying the parent so that a new search, for example one
    /// submitted while the list shows page 4, starts at the first page of results for the new
    /// criteria.
    /// </summary>
    private async Task HandleSearchUsers()
    {
        SearchUsersInputDto.PageNumber = 1;
        // Awaiting the callback keeps this handler running until the parent's handler has
        // finished.
        await SearchChangedCallback.InvokeAsync(SearchUsersInputDto);
    }
}
