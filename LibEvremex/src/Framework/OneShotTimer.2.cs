/*
 * Runs an action once after a delay in milliseconds on a System.Timers.Timer.
 */
namespace LibEvremex.Framework
{
    using System;
    using System.Timers;

    public class OneShotTimer
    {
        private readonly double _delay;
        private readonly Action _action;

        public OneShotTimer(int delay, Action action)
        {
            _delay = delay;
            _action = action;
        }

        public void Run()
        {
            // Each Run creates a new timer, so calling Run twice schedules the action twice.
            Timer timer = new Timer
            {
                AutoReset = false,
                Interval = _delay,
            };

            timer.Elapsed += delegate (object _, ElapsedEventArgs __)
            {
                _action.Invoke();
                // The timer disposes of itself once the action has run.
                timer.Dispose();
            };

            timer.Start();
        }
    }
}
