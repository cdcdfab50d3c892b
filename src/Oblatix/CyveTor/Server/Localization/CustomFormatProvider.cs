/*
 * Exposes the current thread's culture for formatting.
 */
using System.Globalization;

namespace Oblatix.CyveTor.Server.Localization;

public static class CustomFormatProvider
{
    public static CultureInfo CurrentCulture => CultureInfo.CurrentCulture;
}
