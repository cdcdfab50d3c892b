using Oblatix.CyveTor.Shared.Logging;

namespace Oblatix.CyveTor.Shared.Profiling;

public static class ProfilerController
{
    /// <summary>
    /// Ends profiling for the run and logs how long the application ran.
    /// </summary>
    public static void Stop(Func<TimeSpan> getAppTime) => ApplicationLog.WriteInfo("Application ran for {0}", getAppTime());
}
