/*
 * Runs the real web host in-process on a background thread, with in-memory settings that point at
 * a temp folder, a free loopback port and a fixed administrator account. The constructor blocks
 * until the server answers or about ten seconds pass. Dispose cancels the token, joins the thread,
 * then stops and shuts down the controller, in that order. Static helpers build the program's
 * container without HTTP and fake a signed-in request user. The assembly attribute stops tests
 * from running in parallel, because logging, key material and console output are process-wide.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Net.Http.Headers;
using System.Text;
using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Server.Passwords;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared.Logging;
using Server.Shell;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests;

/// <summary>
/// Starts the server as Program.Main does, on a free port of 127.0.0.1 with its own data folder.
/// </summary>
public sealed class TestServer : IDisposable
{
    /// <summary>
    /// Cancelling this token is what makes Controller.Start return on the server thread.
    /// </summary>
    private readonly CancellationTokenSource _stop = new();
    private readonly Thread _thread;

    public TestServer(Dictionary<string, string?>? settings = null, string? folder = null)
    {
        // A folder the caller passes is used as is; otherwise a new temp folder is created.
        Folder = folder ?? Directory.CreateTempSubdirectory("cyvetor-").FullName;
        // Port 0 makes the OS choose a free port, which is read back and released for the host to
        // bind.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        var values = new Dictionary<string, string?>
        {
            ["Server:DataDir"] = Path.Combine(Folder, "Data"),
            ["Server:LogsDir"] = Path.Combine(Folder, "Logs"),
            ["Server:Url"] = Url,
            ["Server:Administrator:Username"] = "Admin",
            ["Server:Administrator:Password"] = "secret",
        };
        // Caller settings are applied after the defaults, so they override them, and a null value
        // replaces the default too.
        foreach (var setting in settings ?? new())
        {
            values[setting.Key] = setting.Value;
        }

        AppSettings = new GlobalAppSettings(new ConfigurationBuilder().AddInMemoryCollection(values).Build());
        var fileLoggerWriter = new FileLoggerWriter(AppSettings);
        // The file logger is registered globally before the controller is built.
        ApplicationLog.Initialize(fileLoggerWriter);
        Controller = new WebHostController(AppSettings, fileLoggerWriter, () => TimeSpan.Zero);
        // Key material must be set before Initialize wires up data protection.
        KeyMaterialLoader.InitializeKey();
        KeyMaterialLoader.InitializeIv();
        // start: false only prepares the host; running it happens on the dedicated thread below,
        // so the constructor can go on to wait for it.
        Controller.Initialize<Startup>(new(Array.Empty<string>()), Array.Empty<Assembly>(), start: false);
        _thread = new Thread(() => Controller.Start(_stop.Token));
        _thread.Start();
        using var client = new HttpClient();
        // Up to 100 probes 100 ms apart. If the server never answers, the constructor still
        // returns and later requests fail instead.
        for (var i = 0; i < 100 && !Listening(client); i++)
        {
            Thread.Sleep(100);
        }
    }

    public string Folder { get; }

    public string Url { get; }

    public GlobalAppSettings AppSettings { get; }

    public WebHostController Controller { get; }

    /// <summary>
    /// Each access opens a new DbContext over the data folder's database file, so results are
    /// always read fresh from disk.
    /// </summary>
    public UserDatabase Users => new(new DbContext(Path.Combine(Folder, "Data", "CyveTor.db")));

    /// <summary>
    /// A client signed in with HTTP Basic as the given user (the administrator by default).
    /// </summary>
    public HttpClient Client(string username = "Admin", string password = "secret") => new()
    {
        BaseAddress = new Uri(Url),
        DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{username}:{password}"))) }
    };

    /// <summary>
    /// A signed-in CyveTor user in no server role.
    /// </summary>
    public async Task<HttpClient> UserClientAsync(string username)
    {
        // Stores the user directly with a hashed fixed password, using the username for its key
        // and name fields, then signs in over Basic auth.
        await Users.SaveAsync(ServerUser.CreateNew("CyveTor", username, username, username, password: new PasswordHasher().HashPassword("pw")), default);
        return Client(username, "pw");
    }

    /// <summary>
    /// The program's container over a new data folder, with the startup services (storage and the
    /// administrator) started, and the administrator signed in.
    /// </summary>
    public static IServiceProvider ProgramServices()
    {
        // This container has its own data folder and no URL or logs directory; key material is set
        // first because startup services encrypt data.
        KeyMaterialLoader.InitializeKey();
        KeyMaterialLoader.InitializeIv();
        var appSettings = new GlobalAppSettings(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Server:DataDir"] = Directory.CreateTempSubdirectory("cyvetor-").FullName,
            ["Server:Administrator:Password"] = "secret",
        }).Build());
        var services = Oblatix.CyveTor.Server.AutofacConfiguratorFactory.Create(appSettings, new(Array.Empty<string>())).Configure();
        // Blocks until storage and the administrator exist. The following SignIn(…, 1) relies on
        // the administrator being user 1.
        services.GetRequiredService<Oblatix.CyveTor.Shared.StartupServices.StartupServiceController>().StartAllServicesAsync(default).GetAwaiter().GetResult();
        SignIn(services, 1);
        return services;
    }

    /// <summary>
    /// Makes the user the signed-in user of the current request.
    /// </summary>
    public static void SignIn(IServiceProvider services, int userId) =>
        services.GetRequiredService<Microsoft.AspNetCore.Http.IHttpContextAccessor>().HttpContext = new Microsoft.AspNetCore.Http.DefaultHttpContext
        {
            User = new System.Security.Claims.ClaimsPrincipal(new System.Security.Claims.ClaimsIdentity(
                new[] { new System.Security.Claims.Claim(System.Security.Claims.ClaimTypes.NameIdentifier, userId.ToString()) }, "test"))
        };

    /// <summary>
    /// Any HTTP response, whatever its status, counts as listening; only a refused or failed
    /// connection returns false.
    /// </summary>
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
        // The token is cancelled and the thread joined before Stop and Shutdown, so the controller
        // is not torn down while Start is still running.
        _stop.Cancel();
        _thread.Join();
        Controller.Stop("test");
        Controller.Shutdown();
    }
}
