/*
 * Wraps a Stopwatch whose Start, Stop, Reset and Restart carry Conditional("DEBUG"), so calls to
 * them compiled without DEBUG defined are removed. The read-only properties still work in such
 * builds but then report zero elapsed time and not running.
 */
using System;
using System.Diagnostics;

namespace EVNETO.Common.Utility
{
    public class DebugStopwatch
    {
        Stopwatch sw = new Stopwatch();
        public DebugStopwatch()
        {

        }

        [Conditional("DEBUG")]
        public void Start()
        {
            sw.Start();
        }

        [Conditional("DEBUG")]
        public void Stop()
        {
            sw.Stop();
        }

        [Conditional("DEBUG")]
        public void Reset()
        {
            sw.Reset();
        }

        [Conditional("DEBUG")]
        public void Restart()
        {
            sw.Restart();
        }

        public TimeSpan Elapsed => sw.Elapsed;

        public long ElapsedMilliseconds => sw.ElapsedMilliseconds;

        public bool IsRunning => sw.IsRunning;
    }
}
