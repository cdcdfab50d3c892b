/*
 * Lower- or upper-cases only the first character, invariantly, and returns an empty string
 * unchanged, e.g. "UserId" gives "userId".
 */
namespace Oblatix.CyveTor.Shared.Helpers;

public static class StringCaseExtensions
{
    public static string ToCamelCase(this string value) => value.Length == 0 ? value : char.ToLowerInvariant(value[0]) + value[1..];

    public static string ToPascalCase(this string value) => value.Length == 0 ? value : char.ToUpperInvariant(value[0]) + value[1..];
}
