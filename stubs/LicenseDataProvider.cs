// Stand-in for the licence key library, which no package registry serves. It accepts no key: every
// check answers null, so no licence is ever valid here.
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License.Infralution
{
    public class SHA1EncryptionNotSupportedException : Exception;
}

internal class LicenseDataProvider
{
    public ScheduleRule? ValidateLicense(string order, string guid) => null;

    public ScheduleRule? FindScheduleRule(string product, string edition) => null;

    public ScheduleRule? GetLicense(string licenseName, string licenseKey) => null;
}
