namespace Oblatix.CyveTor.Shared.AppSettings;

public interface IGlobalAppSettingsSnapshot
{
    /// <summary>
    /// The stored value of the key, else the configuration value, else default.
    /// </summary>
    T? Get<T>(string key);
}
