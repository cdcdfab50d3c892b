using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Server.Host.StartupServices;

/// <summary>
/// Opens the storage of the default provider (SQLite), creates its tables, and attaches it to the
/// settings as their store.
/// </summary>
public class StorageConfigurationStartupService(GlobalAppSettings appSettings, DbContext dbContext) : IStartupService
{
    public static string DefaultProviderName { get; set; } = "SQLite";

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        using var reader = new StreamReader(typeof(DbContext).Assembly.GetManifestResourceStream("Backend.Schema.sql")!);
        await dbContext.ExecuteAsync(await reader.ReadToEndAsync(cancellationToken), null, cancellationToken);
        appSettings.Store = dbContext;
        ApplicationLog.WriteInfo("Storage: {0}", dbContext.Path);
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
