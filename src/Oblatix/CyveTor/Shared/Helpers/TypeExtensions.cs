/*
 * Typed lookup of one attribute on a type, null when absent, and ordinal case-insensitive string
 * equality where two nulls match.
 */
namespace Oblatix.CyveTor.Shared.Helpers;

public static class TypeExtensions
{
    public static T? GetCustomAttribute<T>(this Type type, bool inherit) where T : Attribute =>
        (T?)Attribute.GetCustomAttribute(type, typeof(T), inherit);

    public static bool EqualsIgnoringCase(this string? value, string? other) => string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
}
