/*
 * Polls a predicate on a repeating timer until it holds or a timeout passes, then stops and calls
 * the success or timeout callback. Start checks the predicate at once, so a condition that is
 * already true succeeds on the caller's thread without starting the timer. Later checks run on
 * timer threads. Elapsed time is counted in whole intervals rather than measured.
 */
using System;
using System.Timers;

namespace LibEvremex.Framework
{
    public class SimpleAwaiter : IDisposable
    {
        private readonly int _intervalMs;
        private readonly Action _onSucces;
        private readonly Action _onTimeout;

        private readonly Func<bool> _predicate;

        private readonly int _timeoutMs;
        private readonly Timer _timer;

        /// <summary>
        /// Sum of the intervals ticked since the last Start or Stop; e.g. interval 100 ms with
        /// timeout 250 ms times out on the third tick, at 300.
        /// </summary>
        private double _elapsedTime;

        /// <summary>
        /// The int casts drop fractions of a millisecond.
        /// </summary>
        public SimpleAwaiter(Func<bool> predicate, TimeSpan interval, TimeSpan timeout, Action onSuccess,
            Action onTimeout) : this(predicate, (int) interval.TotalMilliseconds, (int) timeout.TotalMilliseconds, onSuccess, onTimeout)
        {
        }

        public SimpleAwaiter(Func<bool> predicate, int intervalMs, int timeoutMs, Action onSucces, Action onTimeout)
        {
            _intervalMs = intervalMs;
            _timeoutMs = timeoutMs;
            _predicate = predicate;
            _onSucces = onSucces;
            _onTimeout = onTimeout;

            _timer = new Timer(_intervalMs)
            {
                    AutoReset = true
            };

            // Repeating ticks call HandleTimerElapsed until success or timeout stops the timer.
            _timer.Elapsed += HandleTimerElapsed;
        }

        public static SimpleAwaiter AwaitNow(Func<bool> predicate, int intervalMs, int timeoutMs, Action onSuccess, Action onTimeout)
        {
            var awaiter = new SimpleAwaiter(predicate, intervalMs, timeoutMs, onSuccess, onTimeout);
            awaiter.Start();
            return awaiter;
        }

        public static SimpleAwaiter AwaitNow(Func<bool> predicate, TimeSpan interval, TimeSpan timeout, Action onSuccess, Action onTimeout)
        {
            var awaiter = new SimpleAwaiter(predicate, interval, timeout, onSuccess, onTimeout);
            awaiter.Start();
            return awaiter;
        }

        public void Start()
        {
            // Stopping and zeroing first lets Start be called again to restart the wait from
            // scratch.
            _timer.Stop();
            _elapsedTime = 0f;

            if (_predicate())
            {
                OnSuccess();
                return;
            }

            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
            _elapsedTime = 0f;
        }

        private void HandleTimerElapsed(object sender, ElapsedEventArgs e)
        {
            _elapsedTime += _intervalMs;

            if (_predicate())
            {
                OnSuccess();
                return;
            }

            // Checked only after the predicate, so a condition met on the final tick counts as
            // success.
            if (_elapsedTime >= _timeoutMs)
            {
                OnTimeout();
            }
        }

        private void OnTimeout()
        {
            _timer.Stop();
            _onTimeout();
        }

        private void OnSuccess()
        {
            // The timer is stopped before the callback, so no further ticks are scheduled.
            _timer.Stop();
            _onSucces();
        }

        public void Dispose()
        {
            _timer?.Stop();
            _timer?.Dispose();
        }
    }
}
