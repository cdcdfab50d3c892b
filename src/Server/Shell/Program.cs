/*
 * Builds configuration, console output, file logging and key material, then initializes the web
 * host controller without starting it. Under the Windows service manager a service runs the
 * controller. Otherwise it runs in the foreground until Ctrl+C or SIGTERM cancels a shared token,
 * and is then stopped with that reason. Shutdown follows on both paths.
 */
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.Host.WindowsService;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.ConsoleWriting;
using Oblatix.CyveTor.Shared.Logging;

namespace Server.Shell;

public static class Program
{
    /// <summary>
    /// Reads appsettings.json beside the program, the environment and the command line, starts
    /// the server and runs it until Ctrl+C or SIGTERM (or the Windows service stop command).
    /// </summary>
    public static void Main(string[] args)
    {
        // Started first, so the elapsed time the controller reports counts from process start.
        var appTime = Stopwatch.StartNew();
        // The --console-json switch is left out of configuration, because ServerStartupArguments
        // reads it from the raw args below.
        var configuration = new ConfigurationBuilder()
            .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"), optional: true)
            .AddEnvironmentVariables()
            .AddCommandLine(args.Where(a => a != "--console-json").ToArray())
            .Build();
        var appSettings = new GlobalAppSettings(configuration);
        var startupArguments = new ServerStartupArguments(args);
        if (startupArguments.JsonConsole)
        {
            ConsoleWriter.Output = new JsonSerializedConsoleWriterOutput();
        }

        var fileLoggerWriter = new FileLoggerWriter(appSettings);
        ApplicationLog.Initialize(fileLoggerWriter);
        var controller = new WebHostController(appSettings, fileLoggerWriter, () => appTime.Elapsed);
        KeyMaterialLoader.InitializeKey();
        KeyMaterialLoader.InitializeIv();
        // With start: false the host is only built, and the branch below decides how it runs.
        controller.Initialize<Startup>(startupArguments, Array.Empty<Assembly>(), start: false);

        if (OperatingSystem.IsWindows() && WindowsServiceHelper.IsRunningAsService)
        {
            ServiceBase.Run(new WebHostService(controller));
        }
        else
        {
            using var cancellationTokenSource = new CancellationTokenSource();
            var reason = "Ctrl+C";
            Console.CancelKeyPress += (_, e) =>
            {
                // Cancelling the event keeps the process alive, so Stop and Shutdown below still
                // run.
                e.Cancel = true;
                cancellationTokenSource.Cancel();
            };
            // Service managers stop a program with SIGTERM: it stops the server as Ctrl+C does.
            using var terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
            {
                context.Cancel = true;
                // Set before cancelling, so Stop reports SIGTERM rather than the default reason.
                reason = "SIGTERM";
                cancellationTokenSource.Cancel();
            });
            controller.Start(cancellationTokenSource.Token);
            controller.Stop(reason);
        }

        controller.Shutdown();
    }
}
