namespace SeldeLia.DevKit.Web.Filters;

/// <summary>
/// Marks a page whose request body holds secrets (passwords, codes) and must not be logged.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class DoNotLogRequestBodyAttribute : Attribute
{
}
