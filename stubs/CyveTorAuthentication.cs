// Stand-in for the sign-in of the larger program.
namespace Oblatix.CyveTor.Server.Authentication.CyveTor;

public class CyveTorAuthenticationModule
{
}
