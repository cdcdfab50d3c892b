using Oblatix.CyveTor.Shared.Logging;

namespace Oblatix.CyveTor.Shared.StartupServices;

/// <summary>
/// Starts the startup services in their registration order and stops them in reverse.
/// </summary>
public class StartupServiceController(IEnumerable<IStartupService> services)
{
    private readonly IStartupService[] _services = services.ToArray();

    public async Task StartAllServicesAsync(CancellationToken cancellationToken)
    {
        foreach (var service in _services)
        {
            await service.StartAsync(cancellationToken);
        }
    }

    /// <summary>
    /// A service that fails or takes longer than its timeout is logged and the next one is stopped.
    /// </summary>
    public async Task StopAllServicesAsync(TimeSpan timeoutPerService, CancellationToken cancellationToken)
    {
        foreach (var service in _services.Reverse())
        {
            try
            {
                await service.StopAsync(cancellationToken).WaitAsync(timeoutPerService, cancellationToken);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                ApplicationLog.WriteError(ex);
            }
        }
    }
}
