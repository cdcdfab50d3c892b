/*
 * Manages the lifecycle of the server's web host. Initialize prepares directories and settings,
 * builds the service provider and the host, and can start the host at once. Start runs the startup
 * services, starts the host and blocks until cancellation, and Stop tears everything down.
 * Initialize must run first, because Start dereferences the provider and host it sets. Stop runs
 * each teardown step through ExecuteAndLogError, so a failure in one step is logged and the later
 * steps still run.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.Host.ServiceWorkers;
using Oblatix.CyveTor.Server.Host.StartupServices;
using Oblatix.CyveTor.Server.Host.WindowsService;
using Oblatix.CyveTor.Server.Host.WindowsService.Database.UserModel;
using Oblatix.CyveTor.Server.Triggers.DiscordNotifications;
using Oblatix.CyveTor.Server.Triggers.Emails;
using Oblatix.CyveTor.Server.Web;
using Oblatix.CyveTor.Server.Web.CyveTorLinks;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.ConsoleWriting;
using Oblatix.CyveTor.Shared.DataStream.InternalDbModel.Writing;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Logging.LogEntries;
using Oblatix.CyveTor.Shared.Passwords;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.RecurringJobs;
using Oblatix.CyveTor.Shared.Screenshots;
using Oblatix.CyveTor.Shared.StartupServices;
using Oblatix.CyveTor.Shared.SystemInformation;
using Oblatix.CyveTor.Shared.Timelines.Sharing;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.Extensions.DependencyInjection;

namespace Server.Shell
{
    public class WebHostController
    {
        private readonly GlobalAppSettings _appSettings;
        private readonly FileLoggerWriter _fileLoggerWriter;
        private readonly Func<TimeSpan> _getAppTime;
        /// <summary>
        /// Initialize sets this field and uses it as a run-once guard; a second call throws.
        /// </summary>
        private IServiceProvider? _serviceProvider;
        private IWebHost? _webHost;
        /// <summary>
        /// Only Start assigns this field, so Stop skips service shutdown when the host was started
        /// by Initialize alone.
        /// </summary>
        private StartupServiceController? _startupServiceController;

        public WebHostController(GlobalAppSettings appSettings, FileLoggerWriter fileLoggerWriter,
            Func<TimeSpan> getAppTime)
        {
            _appSettings = appSettings;
            _fileLoggerWriter = fileLoggerWriter;
            _getAppTime = getAppTime;
        }

        public void Stop(string reason)
        {
            try
            {
                using (Profiler.NewTask("WebHostController.Stop"))
                {
                    ExecuteAndLogError(() =>
                    {
                        // With no host built, this step only logs the reason; the dispose and
                        // service steps below still run.
                        if (_webHost == null)
                        {
                            ApplicationLog.WriteInfo($"Stopping server ({reason})...");
                            return;
                        }

                        _webHost.Stop(reason);
                    });

                    ExecuteAndLogError(() =>
                    {
                        // The pattern match is false for a null host or a host that is not
                        // disposable, and in that case the field stays as it is.
                        if (_webHost is IDisposable webHost)
                        {
                            webHost.Dispose();
                            _webHost = null;
                        }
                    });

                    ExecuteAndLogError(() =>
                    {
                        // Two limits apply: the services get one minute through the argument, and
                        // the token cancels the wait after three minutes, so Wait throws
                        // OperationCanceledException, which is then logged.
                        using var cts = new CancellationTokenSource();
                        cts.CancelAfter(TimeSpan.FromMinutes(3));
                        _startupServiceController?.StopAllServicesAsync(TimeSpan.FromMinutes(1), cts.Token)
                            .Wait(cts.Token);
                    });
                }

                ExecuteAndLogError(() => { ProfilerController.Stop(_getAppTime); });
            }
            finally
            {
                // Because this is in finally, the stopped line prints even when creating or
                // disposing the profiler task throws.
                ConsoleWriter.Info($"CyveTor Server {SystemInfo.Current.ApplicationVersionString} stopped.",
                    ConsoleLineEnding.NewLine, ConsoleLogging.DoNotLogOutput);
            }
        }

        private void ExecuteAndLogError(Action a)
        {
            try
            {
                a();
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }
        }

        public string? Initialize<TStartup>(ServerStartupArguments startupArguments, Assembly[] additionalControllerAssemblies, bool start) where TStartup : class
        {
            if (_serviceProvider != null)
            {
                throw new InvalidOperationException("Already initialized.");
            }

            // Relative paths used later resolve against the main assembly's folder, whatever
            // directory launched the process.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(MainAssembly.Current.Location)!);
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                WindowsServiceHelper.Initialize(_appSettings);
            }

            FileServer.Initialize(_appSettings);
            var snapshot = _appSettings.GetSnapshot();
            EnsureDirectoryExists(snapshot.DataDir());
            EnsureDirectoryExists(snapshot.LogsDir());
            try
            {
                Console.WriteLine($"CyveTor Server {SystemInfo.Current.ApplicationVersionString} started.");
                // These values are set before the container is built and the host initialized, so
                // anything that reads them during that setup sees them.
                StorageConfigurationStartupService.DefaultProviderName = "SQLite";
                ScreenshotStorageConfigurationService.DefaultProviderName = "LocalDisk";
                _serviceProvider = AutofacConfiguratorFactory.Create(_appSettings, startupArguments)
                    .Configure();
                _webHost = _serviceProvider.GetRequiredService<IWebHost>();
               _webHost.Initialize<TStartup>( additionalControllerAssemblies, _fileLoggerWriter);

              // Returns the URL only when start is true and the host starts. A false result from
              // Start gives null instead of the exception that Start(CancellationToken) throws.
              return start && _webHost.Start() ? _webHost.Url : null;
            }
            finally
            {
                // These lines are logged even when initialization threw, so the log still records
                // the environment of a failed start.
                ApplicationLog.WriteInfo("Interactive: {0}", Environment.UserInteractive);
                ApplicationLog.WriteInfo("Host environment type: {0}", HostEnvironment.Type);
                var minActivityDate = snapshot.MinActivityDate();
                if (minActivityDate != null)
                {
                    ApplicationLog.WriteInfo("Minimum activity date: {0}",
                        minActivityDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// Starts the startup services, then the web host, and runs until the token is cancelled.
        /// </summary>
        public void Start(CancellationToken cancellationToken)
        {
            _startupServiceController = _serviceProvider!.GetRequiredService<StartupServiceController>();
            // The startup services finish starting before the host starts; GetResult rethrows
            // their exception unwrapped.
            _startupServiceController.StartAllServicesAsync(cancellationToken).GetAwaiter().GetResult();
            if (!_webHost!.Start())
            {
                throw new InvalidOperationException($"The web host did not start on {_webHost.Url}.");
            }

            // Blocks the calling thread until the token is cancelled, so the caller must cancel it
            // to return.
            cancellationToken.WaitHandle.WaitOne();
        }

        public void Shutdown()
        {
            ApplicationLog.WriteInfo(new ApplicationStopLogEntry());
        }

        private static void EnsureDirectoryExists(string path)
        {
            // Directory.CreateDirectory also creates missing parent folders, and this check keeps
            // the message from printing for folders that already exist.
            if (!Directory.Exists(path))
            {
                Console.WriteLine("Creating directory: {0}", path);
                Directory.CreateDirectory(path);
            }
        }
    }
}
