/*
 * Records named lap times: each SaveDuration call stores, as an anonymous object, the time since
 * the previous call, or since construction for the first call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace AppFrm.Core.Diagnostics;

public class ExtendedStopwatch
{
    public Stopwatch Stopwatch { get; } = Stopwatch.StartNew();
    private TimeSpan lastElapsed = TimeSpan.Zero;
    public List<object> Durations { get; } = new();

    public void SaveDuration(string durationName)
    {
        var now = Stopwatch.Elapsed;
        var diff = now - lastElapsed;
        lastElapsed = now;

        Durations.Add(new { DurationName = durationName, Duration = diff });
    }
}
