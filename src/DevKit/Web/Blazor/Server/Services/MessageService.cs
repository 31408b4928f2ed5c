namespace SeldeLia.DevKit.Web.Blazor.Server.Services;

/// <summary>
/// Carries message keys between the components of one circuit, e.g. from a dialog to the page
/// that opened it.
/// </summary>
public class MessageService
{
    public event Action<string> OnMessage;

    public void Publish(string messageKey) => OnMessage?.Invoke(messageKey);
}
