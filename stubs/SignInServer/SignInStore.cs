// Part of the sign-in server stand-in (see Program.cs): the codes and tokens it has given out.
using System.Collections.Concurrent;

namespace SignInServer;

public record SignedInUser(string Email, string Name);

public class SignInStore
{
    public ConcurrentDictionary<string, SignedInUser> Codes { get; } = new();

    public ConcurrentDictionary<string, SignedInUser> Tokens { get; } = new();

    /// <summary>
    /// Stores the user under a new random key and returns the key.
    /// </summary>
    public string Add(ConcurrentDictionary<string, SignedInUser> items, SignedInUser user)
    {
        var key = Guid.NewGuid().ToString("N");
        items[key] = user;

        return key;
    }
}
