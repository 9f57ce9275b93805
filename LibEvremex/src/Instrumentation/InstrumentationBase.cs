/*
 * Gives every instrumentation class an NLog logger named after its type argument, plus the shared,
 * capped event log.
 */
using LibEvremex.Event_Collection;
using NLog;

namespace LibEvremex.Instrumentation
{
    public abstract class InstrumentationBase<T>
        where T : class
    {
        protected readonly ILogger _logger = LogManager.GetLogger(typeof(T).ToString());
        protected readonly IEventLog _eventLog = EventLog.Instance;
    }
}
