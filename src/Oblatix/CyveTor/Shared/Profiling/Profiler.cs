/*
 * Each task handle starts a stopwatch when created and logs its elapsed milliseconds through the
 * application log when disposed, so timed code belongs inside a using block.
 */
using System.Diagnostics;
using Oblatix.CyveTor.Shared.Logging;

namespace Oblatix.CyveTor.Shared.Profiling;

/// <summary>
/// Times named tasks and logs how long each took.
/// </summary>
public static class Profiler
{
    public static IDisposable NewTask(string name) => new ProfilerTask(name, Stopwatch.StartNew());

    public static IDisposable Task(string name, object? data = null) => NewTask(name);

    private sealed record ProfilerTask(string Name, Stopwatch Stopwatch) : IDisposable
    {
        /// <summary>
        /// Logs nothing while ApplicationLog has no writer.
        /// </summary>
        public void Dispose() => ApplicationLog.WriteInfo("Task {0} took {1} ms", Name, Stopwatch.ElapsedMilliseconds);
    }
}
