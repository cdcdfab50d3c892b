using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Logging;
using Server.Shell;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests;

/// <summary>
/// Starts the server as Program.Main does, on a free port of 127.0.0.1 with its own data folder.
/// </summary>
public sealed class TestServer : IDisposable
{
    private readonly CancellationTokenSource _stop = new();
    private readonly Thread _thread;

    public TestServer(Dictionary<string, string?>? settings = null, string? folder = null)
    {
        Folder = folder ?? Directory.CreateTempSubdirectory("cyvetor-").FullName;
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        var values = new Dictionary<string, string?>
        {
            ["Server:DataDir"] = Path.Combine(Folder, "Data"),
            ["Server:LogsDir"] = Path.Combine(Folder, "Logs"),
            ["Server:Url"] = Url,
        };
        foreach (var setting in settings ?? new())
        {
            values[setting.Key] = setting.Value;
        }

        AppSettings = new GlobalAppSettings(new ConfigurationBuilder().AddInMemoryCollection(values).Build());
        var fileLoggerWriter = new FileLoggerWriter(AppSettings);
        ApplicationLog.Initialize(fileLoggerWriter);
        Controller = new WebHostController(AppSettings, fileLoggerWriter, () => TimeSpan.Zero);
        KeyMaterialLoader.InitializeKey();
        KeyMaterialLoader.InitializeIv();
        Controller.Initialize<Startup>(new(Array.Empty<string>()), Array.Empty<Assembly>(), start: false);
        _thread = new Thread(() => Controller.Start(_stop.Token));
        _thread.Start();
        using var client = new HttpClient();
        for (var i = 0; i < 100 && !Listening(client); i++)
        {
            Thread.Sleep(100);
        }
    }

    public string Folder { get; }

    public string Url { get; }

    public GlobalAppSettings AppSettings { get; }

    public WebHostController Controller { get; }

    private bool Listening(HttpClient client)
    {
        try
        {
            client.GetAsync(Url).GetAwaiter().GetResult();
            return true;
        }
        catch (HttpRequestException)
        {
            return false;
        }
    }

    public void Dispose()
    {
        _stop.Cancel();
        _thread.Join();
        Controller.Stop("test");
        Controller.Shutdown();
    }
}
