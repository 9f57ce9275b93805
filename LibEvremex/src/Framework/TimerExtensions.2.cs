/*
 * Restarts a System.Timers.Timer by stopping and starting it, which resets its interval countdown.
 */
namespace LibEvremex.Framework
{
    using System.Timers;

    public static class TimerExtensions
    {
        public static void Restart(this Timer timer)
        {
            timer.Stop();
            timer.Start();
        }
    }
}
