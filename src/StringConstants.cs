// The program's hidden strings and numbers. Their values are not part of this source, so each
// lookup fails with a plain message.

internal static class StringConstants
{
    internal static string yyl(int id) => throw new InvalidOperationException($"Hidden string {id} is not available here.");
}
