/*
 * The operations a server role can grant and that checks require.
 */
namespace Oblatix.CyveTor.Server.Security;

public enum Operation
{
    EditSettings,
    CreateSetup,
    EditScreenshotsSettings,
    EditTimelines,
    ViewUsers
}
