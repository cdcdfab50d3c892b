using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Server.Data;

namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// Reads settings from the store of JSON values per scope first, then from configuration. The store
/// is the Settings table of the SQLite file, attached once storage has been opened.
/// </summary>
public class GlobalAppSettings
{
    public GlobalAppSettings(IConfiguration configuration)
    {
        Configuration = configuration;
    }

    public IConfiguration Configuration { get; }

    public DbContext? Store { get; set; }

    /// <summary>
    /// The domain of directory accounts: the ActiveDirectoryDomain setting, else this host's domain.
    /// </summary>
    public ActiveDirectoryDomainSettings ActiveDirectoryDomainSettings =>
        new(GetSnapshot().Get<string>("ActiveDirectoryDomain") ?? Environment.UserDomainName);

    public IGlobalAppSettingsSnapshot GetSnapshot() => GetSnapshot(SettingsScope.Global);

    public IGlobalAppSettingsSnapshot GetSnapshotForGlobalScope() => GetSnapshot(SettingsScope.Global);

    public Task<IGlobalAppSettingsUpdater> GetUpdaterAsync(CancellationToken cancellationToken = default) =>
        GetUpdaterAsync(new[] { SettingsScope.Global }, null, cancellationToken);

    public Task<IGlobalAppSettingsUpdater> GetUpdaterForGlobalScopeAsync(CancellationToken cancellationToken = default) =>
        GetUpdaterAsync(new[] { SettingsScope.Global }, null, cancellationToken);

    /// <summary>
    /// The updater edits the values of the first scope; the reason is kept for the log only.
    /// </summary>
    public async Task<IGlobalAppSettingsUpdater> GetUpdaterAsync(SettingsScope[] scopes, string? reason, CancellationToken cancellationToken)
    {
        var scope = scopes[0];
        return new GlobalAppSettingsUpdater(this, scope, await ReadAsync(scope, cancellationToken));
    }

    private IGlobalAppSettingsSnapshot GetSnapshot(SettingsScope scope) =>
        new GlobalAppSettingsSnapshot(Configuration, ReadAsync(scope, CancellationToken.None).GetAwaiter().GetResult());

    private async Task<Dictionary<string, JToken>> ReadAsync(SettingsScope scope, CancellationToken cancellationToken)
    {
        if (Store == null)
        {
            return new Dictionary<string, JToken>();
        }

        var rows = await Store.QueryAsync<(string Key, string Value)>(
            "SELECT Key, Value FROM Settings WHERE Scope = @Scope", new { Scope = scope.ToString() }, cancellationToken);
        return rows.ToDictionary(r => r.Key, r => JToken.Parse(r.Value));
    }

    internal async Task WriteAsync(SettingsScope scope, IReadOnlyDictionary<string, JToken> values, CancellationToken cancellationToken)
    {
        var store = Store ?? throw new InvalidOperationException("The settings store is not open yet.");
        await store.ExecuteAsync("DELETE FROM Settings WHERE Scope = @Scope", new { Scope = scope.ToString() }, cancellationToken);
        await store.ExecuteAsync("INSERT INTO Settings (Scope, Key, Value) VALUES (@Scope, @Key, @Value)",
            values.Select(v => new { Scope = scope.ToString(), v.Key, Value = v.Value.ToString(Newtonsoft.Json.Formatting.None) }), cancellationToken);
    }
}
