// Stand-in for the sign-in servers of Google, Microsoft, Facebook and Twitter, which can't be
// reached here. It answers the three steps of an OAuth sign-in on this machine: the authorize page
// asks which email and name sign in and sends the browser back with a code; the token endpoint
// trades the code for an access token; the user-information endpoint tells who holds the token,
// under the field names each provider's handler reads.
using System.Net;
using SignInServer;

var app = WebApplication.CreateBuilder(args).Build();
var store = new SignInStore();

app.MapGet("/authorize", (HttpRequest request) =>
{
    var hidden = string.Concat(new[] { "redirect_uri", "state" }.Select(name =>
        $"<input type=\"hidden\" name=\"{name}\" value=\"{WebUtility.HtmlEncode(request.Query[name])}\">"));

    return Results.Content($"""
        <!DOCTYPE html>
        <html><head><meta charset="utf-8"><title>Sign-in server (stand-in)</title></head>
        <body>
        <h1>Sign-in server (stand-in)</h1>
        <form method="post" action="/authorize">{hidden}
        <p><label>Email <input name="email" type="email" required></label></p>
        <p><label>Name <input name="name" required></label></p>
        <p><button type="submit">Sign in</button></p>
        </form>
        </body></html>
        """, "text/html");
});

app.MapPost("/authorize", (HttpRequest request) =>
{
    var form = request.Form;
    var code = store.Add(store.Codes, new SignedInUser(form["email"]!, form["name"]!));

    return Results.Redirect($"{form["redirect_uri"]}?code={code}&state={Uri.EscapeDataString(form["state"]!)}");
});

app.MapPost("/token", (HttpRequest request) =>
    store.Codes.TryRemove(request.Form["code"].ToString(), out var user)
        ? Results.Json(new { access_token = store.Add(store.Tokens, user), token_type = "Bearer", expires_in = 3600 })
        : Results.BadRequest(new { error = "invalid_grant" }));

app.MapGet("/userinfo", (HttpRequest request) =>
{
    var token = request.Headers.Authorization.ToString().Replace("Bearer ", "");

    if (!store.Tokens.TryGetValue(token, out var user))
        return Results.Unauthorized();

    var firstName = user.Name.Split(' ')[0];

    return Results.Json(new
    {
        id = user.Email,
        sub = user.Email,
        email = user.Email,
        mail = user.Email,
        name = user.Name,
        displayName = user.Name,
        given_name = firstName,
        givenName = firstName,
        first_name = firstName
    });
});

app.Run();
