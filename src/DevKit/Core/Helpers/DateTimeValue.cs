namespace SeldeLia.DevKit.Core.Helpers;

/// <summary>
/// A point in time as the screens show it.
/// </summary>
public class DateTimeValue
{
    public DateTime Value { get; init; }

    /// <summary>
    /// The full date with the long time, in the current culture ("F").
    /// </summary>
    public string FullDateLongTime => Value.ToString("F");
}
