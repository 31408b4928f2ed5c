namespace SeldeLia.DevKit.Application.Srvices;

/// <summary>
/// The signed-in user of the current request or circuit.
/// </summary>
public interface ICurrentUser
{
    /// <summary>
    /// The user's id, or null when nobody is signed in.
    /// </summary>
    string GetUserId();

    bool HasPermission(string permission);
}
