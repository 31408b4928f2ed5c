using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace SeldeLia.DevKit.Core.Extensions;

public static class DataAnnotationExtension
{
    /// <summary>
    /// The name of the member's [Display] attribute, or the member's own name when it has none.
    /// </summary>
    public static string GetEnumDisplayName(this Enum value)
    {
        var member = value.GetType().GetField(value.ToString());

        return member?.GetCustomAttribute<DisplayAttribute>()?.GetName() ?? value.ToString();
    }
}
