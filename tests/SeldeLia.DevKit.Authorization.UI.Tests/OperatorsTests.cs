/*
 * Tests operator management through IOperatorService, the rendered operators list with its
 * register dialog, and the roles editor. Operators are seeded by registering them and then setting
 * their roles. Service, Render, SignInAs, Modals and Toasts come from ComponentTests. Each test
 * uses its own email prefix and searches by term, so rows created elsewhere stay out of the
 * asserted lists. The roles test checks a role change twice: in the database, and in what a fresh
 * HTTP sign-in is allowed to open.
 */
using Bunit;
using Microsoft.EntityFrameworkCore;
using SeldeLia.DevKit.Authorization.Dtos.Operators;
using SeldeLia.DevKit.Authorization.Infrastructure;
using SeldeLia.DevKit.Authorization.Services.Operators;
using SeldeLia.DevKit.Authorization.UI.Pages.Operators;
using SeldeLia.DevKit.Authorization.UI.Pages.Operators.Components;
using SeldeLia.DevKit.Core.Helpers;

namespace SeldeLia.DevKit.Authorization.UI.Tests;

/// <summary>
/// The operators list, the register dialog and an operator's roles.
/// </summary>
public class OperatorsTests(AppFactory app) : ComponentTests(app)
{
    /// <summary>
    /// Registration does not return the id, so the new user is looked up by email, which must
    /// therefore be unique. Calling with no roles stores an empty role list.
    /// </summary>
    private async Task<string> RegisterOperator(string email, string name, params string[] roles)
    {
        var operators = Service<IOperatorService>();
        await operators.RegisterOperator(new RegisterOperatorDto { Email = email, Name = name, Password = "secret1" });
        var id = Service<AuthorizationDbContext>().Users.Single(u => u.Email == email).Id;
        await operators.UpdateRoles(id, new UpdateOperatorRolesDto { Roles = [.. roles] });

        return id;
    }

    [Fact]
    public async Task SearchOperators_NarrowsByTermRoleAndDates_SortsAndPages()
    {
        // The old operator is backdated to 2021-03-04 so that creation-time ordering and the date
        // bound have a known value to act on.
        var old = await RegisterOperator("op-old@example.com", "Op Old", "Support");
        await RegisterOperator("op-new@example.com", "Op New", "Auditor");
        await App.Register("op-user@example.com", name: "Op User");
        await Service<AuthorizationDbContext>().Users.Where(u => u.Id == old)
            .ExecuteUpdateAsync(s => s.SetProperty(u => u.CreationTime, new DateTime(2021, 3, 4)));
        var operators = Service<IOperatorService>();

        async Task<string[]> Names(SearchOperatorsInputDto input) =>
            (await operators.SearchOperators(input)).Value.Items.Select(u => u.Name).ToArray();

        // Newest first is the default order. "Op User" also matches "Op ", yet it is absent
        // because only operators are searched.
        Assert.Equal(["Op New", "Op Old"], await Names(new() { Term = "Op " }));
        Assert.Equal(["Op Old", "Op New"], await Names(new() { Term = "op-", SortOrder = SortOrder.Ascending }));
        Assert.Equal(["Op New"], await Names(new() { Term = "op-", RoleName = "Auditor" }));
        // A ToDateTime equal to the backdated creation time, midnight of 2021-03-04, still
        // includes that operator.
        Assert.Equal(["Op Old"], await Names(new() { Term = "op-", ToDateTime = new DateTime(2021, 3, 4) }));
        // With one record per page in newest-first order, page 2 holds the second-newest: Op New,
        // then Op Old.
        Assert.Equal(["Op Old"], await Names(new() { Term = "op-", RecordsPerPage = 1, PageNumber = 2 }));
    }

    [Fact]
    public async Task OperatorsPage_ListsOperators_AndShowsARegisteredOneWithoutReloading()
    {
        await RegisterOperator("listed-op@example.com", "Listed Op", "Support");
        // Gives the rendered components a signed-in identity holding the Operators permission.
        SignInAs("operator", "Operators");

        var page = Render<Pages.Operators.Index>();
        page.WaitForAssertion(() => Assert.Contains("Listed Op", page.Markup));

        page.Find("input").Change("Listed");
        page.Find("form").Submit();
        // After searching "Listed", only "Listed Op" is left in the table.
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr")));

        // The dialog's inputs are in the order email, name, password.
        void RegisterInDialog(string email, string name)
        {
            page.FindAll("a").Single(a => a.TextContent == "Register operator").Click();
            Modals.FindAll("input")[0].Change(email);
            Modals.FindAll("input")[1].Change(name);
            Modals.FindAll("input")[2].Change("secret1");
            Modals.Find("form").Submit();
        }

        RegisterInDialog("listed-new@example.com", "Listed New");

        // The new operator shows up in the list that is already rendered, and the dialog closes.
        page.WaitForAssertion(() => Assert.Contains("Listed New", page.Markup));
        Assert.Empty(Modals.FindAll("form"));

        // Registering the same email again leaves the list unchanged and reports the duplicate in
        // a toast.
        RegisterInDialog("listed-new@example.com", "Again");
        Toasts.WaitForAssertion(() => Assert.Contains("This email is already registered.", Toasts.Markup));
    }

    [Fact]
    public async Task UpdateRoles_StoresTheTickedRoles_AndTheNextSignInCarriesTheirPermissions()
    {
        var id = await RegisterOperator("roles@example.com", "Roles Op", "Auditor");
        SignInAs("operator", "Operators");

        // A separate HTTP session signed in as the Auditor operator shows that this role cannot
        // open /users.
        var browser = App.Browser();
        await browser.SignIn("roles@example.com", "secret1");
        Assert.StartsWith("http://localhost/Account/AccessDenied", await browser.Open("/users"));

        var roles = Render<UpdateOperatorRoles>(p => p.Add(r => r.UserId, id));
        roles.WaitForAssertion(() => Assert.True(roles.Find("#role-auditor").HasAttribute("checked")));
        roles.Find("#role-auditor").Change(false);
        roles.Find("#role-support").Change(true);
        roles.Find("form").Submit();
        Toasts.WaitForAssertion(() => Assert.Contains("The roles were updated.", Toasts.Markup));

        var stored = await Service<AuthorizationDbContext>().Users.SingleAsync(u => u.Id == id);
        // Unticking Auditor and ticking Support stores exactly ["Support"].
        Assert.Equal(["Support"], stored.Roles);

        var otherId = await RegisterOperator("other-roles@example.com", "Other Op", "Auditor");
        // Rendering again with another UserId must reload that operator's roles, so the checkbox
        // shows that operator's Auditor and not the previous edit.
        roles.Render(p => p.Add(r => r.UserId, otherId));
        roles.WaitForAssertion(() => Assert.True(roles.Find("#role-auditor").HasAttribute("checked")));

        // Permissions are read at sign-in, so the browser signs out and in again before Support's
        // access to /users can take effect.
        await browser.Get("/logout");
        await browser.SignIn("roles@example.com", "secret1");
        Assert.Equal("OK", await browser.Open("/users"));
        Assert.StartsWith("http://localhost/Account/AccessDenied", await browser.Open("/operators"));
    }

    [Fact]
    public async Task UpdateRoles_KeepsOnlyKnownRoles_AndRefusesAnUnknownOperator()
    {
        var id = await RegisterOperator("known@example.com", "Known Op");
        var operators = Service<IOperatorService>();

        // "Invented" is dropped and "Admin" kept.
        await operators.UpdateRoles(id, new UpdateOperatorRolesDto { Roles = ["Admin", "Invented"] });
        Assert.Equal(["Admin"], (await operators.GetOperator(id)).Value.Roles);
        // Admin expands to these permissions, in this order.
        Assert.Equal(["Users", "Operators", "Changes", "Logs", "Credits"], (await operators.GetOperator(id)).Value.Permissions);

        // An unknown id yields a failed result with a message.
        Assert.Equal("The operator was not found.", (await operators.UpdateRoles("unknown", new UpdateOperatorRolesDto())).Message);
    }
}
