/// <summary>
/// GetText always returns the constant string "Text"; the class holds no state.
/// </summary>
internal class TextProvider
{
    public string GetText()
    {
        return "Text";
    }
}
