/// <summary>
/// A stored licence with the rule it was accepted under. Empty is the trial: a manual build whose
/// rule has no quantity.
/// </summary>
internal record LicenseInfo(LicenseDescriptor Content, ScheduleRule License)
{
    public static readonly LicenseInfo Empty = new(LicenseDescriptor.Empty, new ScheduleRule(false, null, null, null));
}
