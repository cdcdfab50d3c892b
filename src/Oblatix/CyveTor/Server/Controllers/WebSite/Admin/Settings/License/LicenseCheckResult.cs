/*
 * Immutable outcome of validating a license name and key: a null ErrorMessage with date and
 * quantity means success, while each shared static instance carries a fixed error code and no
 * data.
 */
using System;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License
{
    public class LicenseCheckResult
    {
        public LicenseCheckResult(string errorMessage, DateTime? freeUpgradeExpirationDate, int? quantity)
        {
            ErrorMessage = errorMessage;
            FreeUpgradeExpirationDate = freeUpgradeExpirationDate;
            Quantity = quantity;
        }

        /// <summary>
        /// Used when the caller lacks settings rights; every field is null, like a bare success.
        /// </summary>
        public static LicenseCheckResult Null = new LicenseCheckResult(null, null, null);
        public static LicenseCheckResult InvalidLicenseKey = new LicenseCheckResult("Invalid", null, null);
        public static LicenseCheckResult Expired = new LicenseCheckResult("Expired", null, null);
        public static LicenseCheckResult SHA1NotSupported = new LicenseCheckResult("SHA1NotSupported", null, null);

        public string ErrorMessage { get; }
        public DateTime? FreeUpgradeExpirationDate { get; }
        public int? Quantity { get; }
    }
}
