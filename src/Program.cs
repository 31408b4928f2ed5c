using Blazored.Modal.Services;
using Blazored.Toast;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.Facebook;
using Microsoft.AspNetCore.Authentication.Google;
using Microsoft.AspNetCore.Authentication.MicrosoftAccount;
using Microsoft.AspNetCore.Authentication.OAuth;
using Microsoft.AspNetCore.Authentication.Twitter;
using Microsoft.EntityFrameworkCore;
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Authorization.Domain.Users;
using SeldeLia.DevKit.Authorization.Infrastructure;
using SeldeLia.DevKit.Authorization.Services.Account;
using SeldeLia.DevKit.Authorization.Services.Operators;
using SeldeLia.DevKit.Authorization.Services.Otps;
using SeldeLia.DevKit.Authorization.Services.Users;
using SeldeLia.DevKit.Authorization.UI;
using SeldeLia.DevKit.Authorization.UI.Authentication;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Web.Blazor.Server.CookieAuthentication;
using SeldeLia.DevKit.Web.Blazor.Server.Services;
using Stubs.Outbox;

var builder = WebApplication.CreateBuilder(args);
// Serves the packages' files (the Blazor script, the toast styles) from the build output in any
// environment, as `dotnet run` starts it.
builder.WebHost.UseStaticWebAssets();
var configuration = builder.Configuration;
var services = builder.Services;

var authorizationSettings = configuration.GetSection(nameof(AuthorizationSettings)).Get<AuthorizationSettings>() ?? new AuthorizationSettings();
services.AddSingleton(authorizationSettings);

services.AddDbContext<AuthorizationDbContext>(options => options
    .UseSqlite(configuration.GetConnectionString("Authorization"))
    .UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking));

services.AddSingleton(new OutboxSender(configuration["OutboxFolder"]));
services.AddScoped<OtpService>();
services.AddScoped<IOtpService>(provider => provider.GetRequiredService<OtpService>());
services.AddScoped<AccountService>();
services.AddScoped<IAccountService>(provider => provider.GetRequiredService<AccountService>());
services.AddScoped<IUserService, UserService>();
services.AddScoped<IOperatorService, OperatorService>();
services.AddSingleton<IRoleAccessorService, RoleAccessorService>();
services.AddHttpContextAccessor();
services.AddScoped<ICurrentUser, CurrentUser>();
services.AddScoped<ICookieAuthenticationService, CookieAuthenticationService>();
// Scoped: one per circuit, shared by a page and the dialogs it opens.
services.AddScoped<MessageService>();
services.AddScoped<IModalService, ModalService>();
services.AddBlazoredToast();
services.AddLocalization();
// The code pages keep the pending user's id in the session.
services.AddDistributedMemoryCache();
services.AddSession();

services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme)
    .AddCookie(options => options.LoginPath = "/login")
    .AddGoogle(authorizationSettings)
    .AddMicrosoft(authorizationSettings)
    .AddFacebook(authorizationSettings)
    .AddTwitter(authorizationSettings);

// A provider whose "SignInServer:<scheme>" setting holds an address signs in through the sign-in
// server stand-in there (stubs/SignInServer); with the setting empty it keeps its own endpoints.
void UseSignInServer<TOptions>(string scheme) where TOptions : OAuthOptions =>
    services.PostConfigure<TOptions>(scheme, options =>
    {
        var address = configuration[$"SignInServer:{scheme}"];
        if (string.IsNullOrEmpty(address))
            return;

        options.AuthorizationEndpoint = $"{address}/authorize";
        options.TokenEndpoint = $"{address}/token";
        options.UserInformationEndpoint = $"{address}/userinfo";
        // The stand-in and this program speak plain HTTP on this machine, where a Secure cookie
        // would not come back.
        options.CorrelationCookie.SecurePolicy = CookieSecurePolicy.SameAsRequest;
        options.CorrelationCookie.SameSite = SameSiteMode.Lax;
    });
UseSignInServer<GoogleOptions>(GoogleDefaults.AuthenticationScheme);
UseSignInServer<MicrosoftAccountOptions>(MicrosoftAccountDefaults.AuthenticationScheme);
UseSignInServer<FacebookOptions>("Facebook");
UseSignInServer<TwitterOptions>("Twitter");

// One policy per permission that a role grants; the operator's cookie carries its permissions.
var permissions = (configuration.GetSection("Roles").Get<List<GetRoleContractDto>>() ?? []).SelectMany(r => r.Permissions).Distinct();
services.AddAuthorization(options =>
{
    foreach (var permission in permissions)
        options.AddPolicy(permission, policy => policy.RequireClaim(CookieAuthenticationService.PERMISSION_CLAIM_TYPE, permission));
});
services.AddCascadingAuthenticationState();
services.AddRazorPages();
services.AddRazorComponents().AddInteractiveServerComponents();

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    scope.ServiceProvider.GetRequiredService<AuthorizationDbContext>().Database.EnsureCreated();

    // The operator from settings, so that the administration pages can be reached; kept when a
    // user already has its email.
    var firstOperator = configuration.GetSection("FirstOperator");
    await scope.ServiceProvider.GetRequiredService<AccountService>().Register(new User
    {
        Name = firstOperator["Name"],
        Email = firstOperator["Email"],
        EmailConfirmed = true,
        Type = UserType.Operator,
        Roles = firstOperator.GetSection("Roles").Get<List<string>>() ?? []
    }, firstOperator["Password"]);
}

app.MapStaticAssets();
app.UseSession();
app.UseAuthentication();
app.UseAuthorization();
app.UseAntiforgery();

app.MapGet("/", () => Results.Redirect("/user/profile"));
// The external provider's sign-in; it comes back to the external login callback page.
app.MapGet("/externallogin/{provider}", (string provider, string returnUrl) =>
    Results.Challenge(new AuthenticationProperties { RedirectUri = $"/externallogincallback?returnUrl={Uri.EscapeDataString(returnUrl ?? "")}" }, [provider]));
app.MapRazorPages();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();

public partial class Program;
