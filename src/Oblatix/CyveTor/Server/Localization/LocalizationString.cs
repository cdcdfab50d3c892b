using System.Globalization;

namespace Oblatix.CyveTor.Server.Localization;

/// <summary>
/// Localized texts by key. This server ships its default texts only, so every key resolves to its
/// default text.
/// </summary>
public static class LocalizationString
{
    public static string Resolve(CultureInfo culture, string key, string defaultText) => defaultText;
}
