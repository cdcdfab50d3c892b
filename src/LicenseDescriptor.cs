/*
 * Holds a license identifier as a kind plus trimmed product and edition, and converts it to and
 * from text: "1" marks a manual build, otherwise product and edition are hyphen-joined.
 */
using System;

internal record LicenseDescriptor(
    LicenseKind Kind,
    string Product,
    string Edition)
{
    public static readonly LicenseDescriptor Empty = new(LicenseKind.ManualBuild, null, null);

    /// <summary>
    /// Trims on construction, so Parse(" A - B ") yields product "A" and edition "B"; null stays
    /// null.
    /// </summary>
    public string Product { get; } = Product?.Trim();

    public string Edition { get; } = Edition?.Trim();

    public static LicenseDescriptor Create(string order, string guid)
    {
        return new LicenseDescriptor(LicenseKind.Default, order, guid);
    }

    public string ToDisplayString()
    {
        if (Kind == LicenseKind.ManualBuild)
        {
            return "1";
        }

        if (Kind == LicenseKind.Default)
        {
            // A Default descriptor missing either product or edition displays as empty text.
            if (!string.IsNullOrEmpty(Product))
            {
                if (!string.IsNullOrEmpty(Edition))
                {
                    return Product + "-" + Edition;
                }
            }

            return string.Empty;
        }

        return string.Empty;
    }

    public static LicenseDescriptor Parse(string licenseInfoIdAsString)
    {
        if (string.IsNullOrWhiteSpace(licenseInfoIdAsString))
        {
            return null;
        }

        if (licenseInfoIdAsString == "1")
        {
            return new LicenseDescriptor(LicenseKind.ManualBuild, null, null);
        }

        string[] parts = licenseInfoIdAsString.Split("-", StringSplitOptions.None);
        // Only the first two hyphen parts are kept: "X-Y-Z" gives product "X" and edition "Y".
        return new LicenseDescriptor(LicenseKind.Default, parts[0], parts[1]);
    }
}
