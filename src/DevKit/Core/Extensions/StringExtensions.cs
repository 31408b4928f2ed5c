/*
 * Exposes string.IsNullOrWhiteSpace as an extension method call on a string.
 */
namespace SeldeLia.DevKit.Core.Extensions;

public static class StringExtensions
{
    public static bool IsNullOrEmptyOrWhiteSpace(this string value) => string.IsNullOrWhiteSpace(value);
}
