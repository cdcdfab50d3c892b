/*
 * How the process is hosted: as a console or Windows service.
 */
namespace Oblatix.CyveTor.Shared.SystemInformation;

public enum HostEnvironmentType
{
    Console,
    WindowsService
}
