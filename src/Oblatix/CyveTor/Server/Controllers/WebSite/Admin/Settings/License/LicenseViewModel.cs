/*
 * Response shape for the current license; the trial variant fills only LicenseType and Quantity,
 * leaving the rest null.
 */
using System;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License;

public class LicenseViewModel
{
    public string LicenseType { get; set; }
    public string LicenseName { get; set; }
    public string LicenseKey { get; set; }
    public DateTime? FreeUpgradeExpirationDate { get; set; }
    public int? Quantity { get; set; }
    public string LicenseKeyHash { get; set; }
}
