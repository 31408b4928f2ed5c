/*
 * Option classes bound from the AuthorizationSettings configuration section. They hold switches
 * for sign-in, registration, two-factor, mobile confirmation and forced email confirmation, plus
 * one block per external sign-in provider. Every nested object starts non-null, so a missing
 * section leaves every switch false instead of failing on access.
 */
namespace SeldeLia.DevKit.Authorization.Infrastructure;

/// <summary>
/// The "AuthorizationSettings" section of appsettings.json.
/// </summary>
public class AuthorizationSettings
{
    public AccountSettings Settings { get; set; } = new();

    public ExternalLoginsSettings ExternalLogins { get; set; } = new();
}

public class AccountSettings
{
    public bool EnableLogin { get; set; }

    public bool EnableRegister { get; set; }

    public bool EnableTwoFactor { get; set; }

    public bool EnableMobileConfirmation { get; set; }

    /// <summary>
    /// When true, the tests show that registering, and later signing in as an unconfirmed user,
    /// both lead to the code page.
    /// </summary>
    public bool ForceEmailConfirmationOnRegister { get; set; }
}

public class ExternalLoginsSettings
{
    public ClientExternalLoginSettings Google { get; set; } = new();

    public ClientExternalLoginSettings Microsoft { get; set; } = new();

    public FacebookLoginSettings Facebook { get; set; } = new();

    public TwitterLoginSettings Twitter { get; set; } = new();
}

public class ClientExternalLoginSettings
{
    public bool Enabled { get; set; }

    public string ClientId { get; set; }

    public string ClientSecret { get; set; }

    public string CallbackPath { get; set; }
}

/// <summary>
/// Facebook and Twitter use their own key names, so their sections differ in shape from the Google
/// and Microsoft ones.
/// </summary>
public class FacebookLoginSettings
{
    public bool Enabled { get; set; }

    public string AppId { get; set; }

    public string AppSecret { get; set; }

    public string CallbackPath { get; set; }
}

public class TwitterLoginSettings
{
    public bool Enabled { get; set; }

    public string ConsumerKey { get; set; }

    public string ConsumerSecret { get; set; }

    public string CallbackPath { get; set; }
}
