using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using SeldeLia.DevKit.Authorization.Dtos.Account;
using SeldeLia.DevKit.Authorization.Services.Account;

namespace SeldeLia.DevKit.Authorization.UI.Tests;

/// <summary>
/// The real start, on a database and an outbox of its own in a temp folder, with the given
/// settings over appsettings.json.
/// </summary>
public class AppFactory : WebApplicationFactory<Program>
{
    public const string OperatorEmail = "admin@example.com";
    public const string OperatorPassword = "ChangeMe123!";

    public string Folder { get; } = Directory.CreateTempSubdirectory("authorization-tests-").FullName;

    public (string Key, string Value)[] Settings { get; init; } = [];

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:Authorization", $"Data Source={Path.Combine(Folder, "test.db")}");
        builder.UseSetting("OutboxFolder", Path.Combine(Folder, "outbox"));

        foreach (var (key, value) in Settings)
            builder.UseSetting(key, value);
    }

    public Browser Browser() => new(CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false }));

    /// <summary>
    /// Registers a user through the account service, as the register page does.
    /// </summary>
    public async Task<string> Register(string email, string password = "secret1", string name = "Test User")
    {
        using var scope = Services.CreateScope();
        var result = await scope.ServiceProvider.GetRequiredService<IAccountService>()
            .RegisterUser(new RegisterUserDto { Email = email, Password = password, Name = name });

        return result.Value.User.Id;
    }

    public T Service<T>(IServiceScope scope) where T : notnull => scope.ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// The text of the newest message in the outbox for this recipient.
    /// </summary>
    public string LastMessageTo(string recipient) =>
        File.ReadAllText(Directory.GetFiles(Path.Combine(Folder, "outbox"), $"*-{recipient}.txt").Order().Last());

    public string LastCodeTo(string recipient) => Regex.Match(LastMessageTo(recipient), @"\b\d{6}\b").Value;
}

/// <summary>
/// A client that keeps its cookies and posts forms with the antiforgery token of the page it
/// gets first.
/// </summary>
public class Browser(HttpClient client)
{
    public Task<HttpResponseMessage> Get(string url) => client.GetAsync(url);

    public Task<HttpResponseMessage> Post(string url, params (string Name, string Value)[] fields) => PostFrom(url, url, fields);

    /// <summary>
    /// Posts with the antiforgery token of another page, for a page that doesn't show its form.
    /// </summary>
    public async Task<HttpResponseMessage> PostFrom(string formPage, string url, params (string Name, string Value)[] fields)
    {
        var page = await client.GetStringAsync(formPage);
        var token = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;

        var form = fields.Select(f => new KeyValuePair<string, string>(f.Name, f.Value)).Append(new("__RequestVerificationToken", token));

        return await client.PostAsync(url, new FormUrlEncodedContent(form));
    }

    public Task<HttpResponseMessage> SignIn(string email, string password, string returnUrl = "/") =>
        Post($"/login?returnUrl={Uri.EscapeDataString(returnUrl)}", ("Input.Email", email), ("Input.Password", password));

    /// <summary>
    /// The status of a page, or where it redirects to.
    /// </summary>
    public async Task<string> Open(string url)
    {
        var response = await Get(url);

        return response.StatusCode == HttpStatusCode.Redirect ? response.Headers.Location!.OriginalString : response.StatusCode.ToString();
    }
}
