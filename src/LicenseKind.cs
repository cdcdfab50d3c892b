/// <summary>
/// How a licence is held: a manual build (the trial), an order with its key, or a scheduled order.
/// </summary>
internal enum LicenseKind
{
    ManualBuild,
    Default,
    Scheduled
}
