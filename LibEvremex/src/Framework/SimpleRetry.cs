/*
 * Calls a predicate up to a given number of times, returning true at the first success and false
 * once the attempts run out.
 */
using System;
using System.Threading;

namespace LibEvremex.Framework
{
    public static class SimpleRetry
    {
        public static bool TryNow(Func<bool> subject, int attempts, TimeSpan? interval = null)
        {
            // Zero or negative attempts throw ArgumentException, whose message is the parameter
            // name.
            if (attempts <= 0) throw new ArgumentException(nameof(attempts));

            while (attempts > 0)
            {
                --attempts;

                try
                {
                    if (subject())
                    {
                        return true;
                    }

                    // The wait follows only a false result, including the last one. An exception
                    // is swallowed, skips the wait and still uses up an attempt.
                    if (interval is not null)
                    {
                        Thread.Sleep((int) interval.Value.TotalMilliseconds);
                    }
                }
                catch
                {
                    // ignored
                }
            }

            return false;
        }
    }
}
