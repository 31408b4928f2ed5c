/*
 * Tests the users list, user search and a user's details page, plus the HTML helpers that colour
 * flags and end dates. Users are registered with distinct terms, and some are backdated so date
 * bounds and ordering have known values. The page tests render components with chosen permissions,
 * then check the markup, the dialogs and the stored ban state.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using SeldeLia.DevKit.Authorization.Dtos.Users;
using SeldeLia.DevKit.Authorization.Helpers;
using SeldeLia.DevKit.Authorization.Infrastructure;
using SeldeLia.DevKit.Authorization.Services.Account;
using SeldeLia.DevKit.Authorization.Services.Users;
using SeldeLia.DevKit.Authorization.UI.Helpers;
using SeldeLia.DevKit.Authorization.UI.Pages.Users;
using SeldeLia.DevKit.Core.Helpers;

namespace SeldeLia.DevKit.Authorization.UI.Tests;

/// <summary>
/// The users list and a user's page.
/// </summary>
public class UsersTests(AppFactory app) : ComponentTests(app)
{
    [Fact]
    public async Task UsersPage_ListsUsers_SearchesAndPages()
    {
        // D2 pads the numbers so that names and emails run listed01 to listed12.
        for (var i = 1; i <= 12; i++)
            await App.Register($"listed{i:D2}@example.com", name: $"Listed {i:D2}");
        SignInAs("operator", "Users");

        var page = Render<Pages.Users.Index>();
        // The first page shows 10 of the 12 users.
        page.WaitForAssertion(() => Assert.Equal(10, page.FindAll("tbody tr").Count));

        // "Listed 1" matches Listed 10, 11 and 12, which is three rows. It does not match Listed
        // 01.
        page.Find("input").Change("Listed 1");
        page.Find("form").Submit();
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll("tbody tr").Count));

        page.Find("input").Change("listed");
        page.Find("form").Submit();
        // All 12 users match "listed", so two page links appear.
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".page-link").Count));
        page.FindAll(".page-link")[1].Click();
        // In newest-first order, page 2 holds the two earliest users, 02 then 01.
        page.WaitForAssertion(() => Assert.Equal(["Listed 02", "Listed 01"], page.FindAll("tbody tr td:nth-child(2)").Select(c => c.TextContent)));

        page.FindAll("tbody tr")[0].Click();
        Assert.EndsWith("/user/details/" + (await Service<IUserService>().SearchUsers(new SearchUsersInputDto { Term = "Listed 02" })).Value.Items.Single().Id, Services.GetRequiredService<NavigationManager>().Uri);
    }

    [Fact]
    public async Task SearchUsers_NarrowsByTermFilterAndDates_SortsAndPages()
    {
        var first = await App.Register("search-a@example.com", name: "Search A");
        var second = await App.Register("search-b@example.com", name: "Search B");
        await App.Register("search-c@example.com", name: "Search C");
        var db = Service<AuthorizationDbContext>();
        // The first user is backdated to 2020-01-01 10:00 and the second to 2020-01-02 23:00. The
        // third keeps its real creation time.
        await db.Users.Where(u => u.Id == first).ExecuteUpdateAsync(s => s.SetProperty(u => u.CreationTime, new DateTime(2020, 1, 1, 10, 0, 0)));
        await db.Users.Where(u => u.Id == second).ExecuteUpdateAsync(s => s.SetProperty(u => u.CreationTime, new DateTime(2020, 1, 2, 23, 0, 0)));
        await Service<IAccountService>().SetUserIsBanned(second, true);
        var users = Service<IUserService>();

        async Task<string[]> Names(SearchUsersInputDto input) =>
            (await users.SearchUsers(input)).Value.Items.Select(u => u.Name).ToArray();

        Assert.Equal(["Search C", "Search B", "Search A"], await Names(new() { Term = "search-" }));
        Assert.Equal(["Search A", "Search B", "Search C"], await Names(new() { Term = "Search", SortOrder = SortOrder.Ascending }));
        Assert.Equal(["Search B"], await Names(new() { Term = "search", Filter = UserFilter.Banned }));
        // A ToDateTime of 2020-01-02 00:00 still includes Search B, created at 23:00 that day, so
        // the upper bound covers the whole day.
        Assert.Equal(["Search B", "Search A"], await Names(new() { Term = "search", ToDateTime = new DateTime(2020, 1, 2) }));
        // A FromDateTime of 2020-01-02 keeps B and C and drops A, created the day before.
        Assert.Equal(["Search C", "Search B"], await Names(new() { Term = "search", FromDateTime = new DateTime(2020, 1, 2) }));

        // With 2 per page, newest first gives C, B on page 1 and A on page 2. TotalRecords still
        // counts all 3.
        var page = (await users.SearchUsers(new() { Term = "search", RecordsPerPage = 2, PageNumber = 2 })).Value;
        Assert.Equal(3, page.TotalRecords);
        Assert.Equal(["Search A"], page.Items.Select(u => u.Name));
    }

    [Fact]
    public async Task DetailsPage_BansAndUnbansOnlyAfterConfirmation_AndShowsToolsByPermission()
    {
        var userId = await App.Register("ban@example.com");
        // Users and Logs are granted but not Changes, so the traces link shows and the changes
        // link does not.
        SignInAs("operator", "Users", "Logs");

        var page = Render<Details>(p => p.Add(d => d.UserId, userId));
        page.WaitForAssertion(() => Assert.Contains("ban@example.com", page.Markup));
        Assert.Contains("/monitoring/traces/" + userId, page.Markup);
        Assert.DoesNotContain("/tracking/changes/", page.Markup);

        page.FindAll("a").Single(a => a.TextContent.Trim() == "Ban user").Click();
        ClickInDialog("Cancel");
        Assert.False((await Service<IUserService>().GetUserById(userId)).Value.Account.IsBanned);

        page.FindAll("a").Single(a => a.TextContent.Trim() == "Ban user").Click();
        ClickInDialog("Confirm");
        page.WaitForAssertion(() => Assert.Contains("Unban", page.Markup));
        Assert.True((await Service<IUserService>().GetUserById(userId)).Value.Account.IsBanned);

        page.FindAll("a").Single(a => a.TextContent.Trim() == "Unban").Click();
        ClickInDialog("Confirm");
        // The assertion lambda is synchronous, so the service call is waited on with Result.
        page.WaitForAssertion(() => Assert.False(Service<IUserService>().GetUserById(userId).Result.Value.Account.IsBanned));

        var otherId = await App.Register("other@example.com");
        // Rendering again with another UserId loads that user's details.
        page.Render(p => p.Add(d => d.UserId, otherId));
        page.WaitForAssertion(() => Assert.Contains("other@example.com", page.Markup));
    }

    [Fact]
    public void DetailsPage_ForAnUnknownUser_ShowsAnErrorAndLeaves()
    {
        SignInAs("operator", "Users");

        // An unknown id shows an error toast and navigates to /non-existent-page.
        Render<Details>(p => p.Add(d => d.UserId, "unknown"));

        Toasts.WaitForAssertion(() => Assert.Contains("The user was not found.", Toasts.Markup));
        Assert.EndsWith("/non-existent-page", Services.GetRequiredService<NavigationManager>().Uri);
    }

    [Fact]
    public void HtmlHelper_ColoursFlagsAndEndTimes()
    {
        Assert.Contains("text-success", true.GetColoredIcon().Value);
        Assert.Contains("text-danger", false.GetColoredIcon().Value);
        // The ban icon reverses the colours: a true ban flag is red and false is green.
        Assert.Contains("text-danger", true.GetColoredBanIcon().Value);
        Assert.Contains("text-success", false.GetColoredBanIcon().Value);

        // An end time 11 years ahead is shown as the given label, not as a date.
        Assert.Equal("<span>Unlimited</span>", DateTime.Now.AddYears(11).GetColoredEndTime("Unlimited").Value);
        var end = new DateTime(2030, 5, 6, 7, 8, 9);
        // Other end times are written with the "F" full date and time pattern of the current
        // culture.
        Assert.Equal($"<span>{end:F}</span>", end.GetColoredEndTime("Unlimited").Value);
    }
}
