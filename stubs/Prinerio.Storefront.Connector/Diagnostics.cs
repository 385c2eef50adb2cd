/*
 * Stand-in for the storefront connector framework's profiling: each monitored delegate is run and
 * its time added to Elapsed; steps are counted as well. Nested calls are timed once.
 */
using System;
using System.Diagnostics;

namespace Prinerio.Storefront.Connector.Diagnostics
{
    public interface IRuntimeProfilingItem
    {
        T Monitor<T>(Func<T> action);
        T MonitorStep<T>(Func<T> step);
        void MonitorStep(Action step);
    }

    public class RuntimeProfilingItem : IRuntimeProfilingItem
    {
        private readonly Stopwatch _stopwatch = new Stopwatch();

        public TimeSpan Elapsed => _stopwatch.Elapsed;

        public int Steps { get; private set; }

        public T Monitor<T>(Func<T> action)
        {
            var nested = _stopwatch.IsRunning;
            _stopwatch.Start();
            try
            {
                return action();
            }
            finally
            {
                if (!nested)
                {
                    _stopwatch.Stop();
                }
            }
        }

        public T MonitorStep<T>(Func<T> step)
        {
            Steps++;
            return Monitor(step);
        }

        public void MonitorStep(Action step)
        {
            MonitorStep(() =>
            {
                step();
                return true;
            });
        }
    }
}
