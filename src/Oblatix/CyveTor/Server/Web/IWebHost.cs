/*
 * Sets up, starts and stops a web host; Initialize comes before Start, which reports whether the
 * host started.
 */
using System.Reflection;
using Oblatix.CyveTor.Shared.Logging;

namespace Oblatix.CyveTor.Server.Web;

public interface IWebHost
{
    string Url { get; }

    void Initialize<TStartup>(Assembly[] additionalControllerAssemblies, FileLoggerWriter fileLoggerWriter) where TStartup : class;

    bool Start();

    void Stop(string reason);
}
