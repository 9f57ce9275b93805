/*
 * Runs an action once after a delay on a System.Timers.Timer, which calls it on a thread-pool
 * thread. Each Run creates its own timer, so calling Run twice schedules the action twice.
 */
using System;
using System.Timers;

namespace LibEvremex.Framework
{
    public class OneShotTimer
    {
        private readonly Action _action;
        private readonly double _delayMs;

        public OneShotTimer(TimeSpan delay, Action action) : this(delay.TotalMilliseconds, action)
        {
        }

        public OneShotTimer(double delayMs, Action action)
        {
            _delayMs = delayMs;
            _action = action;
        }

        public void Run()
        {
            var timer = new Timer
            {
                    AutoReset = false,
                    Interval = _delayMs
            };
            // AutoReset is false, so this handler fires once, and disposing the timer here
            // releases it after its single tick.
            timer.Elapsed += (_, __) =>
            {
                _action();
                timer.Dispose();
            };
            timer.Start();
        }

        public static void RunNow(double delayMs, Action action)
        {
            new OneShotTimer(delayMs, action).Run();
        }

        public static void RunNow(TimeSpan delay, Action action)
        {
            new OneShotTimer(delay, action).Run();
        }
    }
}
