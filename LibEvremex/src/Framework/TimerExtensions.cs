/*
 * Adds Restart, which stops and starts a timer so its interval counts again from now.
 */
using System.Timers;

namespace LibEvremex.Framework
{
    public static class TimerExtensions
    {
        public static void Restart(this Timer timer)
        {
            timer.Stop();
            timer.Start();
        }
    }
}
