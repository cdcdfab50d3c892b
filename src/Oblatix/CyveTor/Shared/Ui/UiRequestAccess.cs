/*
 * Whether a UI request needs a signed-in user or not.
 */
namespace Oblatix.CyveTor.Shared.Ui;

public enum UiRequestAccess
{
    Authenticated,
    NotAuthenticated
}
