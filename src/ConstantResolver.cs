// The program's hidden strings and numbers. Their values are not part of this source, so each
// lookup fails with a plain message.

internal static class ConstantResolver
{
    internal static int yyr(int id) => throw new InvalidOperationException($"Hidden value {id} is not available here.");
}
