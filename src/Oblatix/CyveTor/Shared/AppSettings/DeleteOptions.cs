/*
 * Passed to the settings updater's Delete, which removes the key whatever option is given.
 */
namespace Oblatix.CyveTor.Shared.AppSettings;

public enum DeleteOptions
{
    User
}
