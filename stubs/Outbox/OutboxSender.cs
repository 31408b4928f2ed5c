// Stand-in for the mail and SMS servers, which can't be reached here: every message that would be
// mailed or texted is written as a file to the outbox folder named in settings ("OutboxFolder"),
// where a user or a test reads it.
namespace Stubs.Outbox;

public class OutboxSender(string folder)
{
    /// <summary>
    /// Writes one file per message: the recipient on the first line, then the text.
    /// </summary>
    public async Task Send(string recipient, string text)
    {
        Directory.CreateDirectory(folder);

        var safeRecipient = string.Concat(recipient.Select(c => char.IsLetterOrDigit(c) || c is '@' or '.' or '+' ? c : '_'));
        var path = Path.Combine(folder, $"{DateTime.UtcNow:yyyyMMddHHmmssfffffff}-{safeRecipient}.txt");

        await File.WriteAllTextAsync(path, $"To: {recipient}{Environment.NewLine}{Environment.NewLine}{text}{Environment.NewLine}");
    }
}
