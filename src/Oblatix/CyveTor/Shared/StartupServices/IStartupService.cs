/*
 * A service that StartupServiceController starts in order and stops in reverse.
 */
namespace Oblatix.CyveTor.Shared.StartupServices;

public interface IStartupService
{
    Task StartAsync(CancellationToken cancellationToken);

    Task StopAsync(CancellationToken cancellationToken);
}
