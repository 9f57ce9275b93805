/*
 * Wraps a mutable log and keeps it at or below the limit by evicting events before each insert.
 * Change notifications from the inner log are forwarded to this wrapper's own subscribers.
 */
using System;
using System.Collections.Generic;

namespace LibEvremex.Event_Collection
{
    public class LimitedSizeEventLog : IEventLog
    {
        private readonly IMutableEventLog _eventLog;
        private readonly uint _limit;
        public event Action EventLogChanged;
        private readonly object _lock = new object();

        public LimitedSizeEventLog(IMutableEventLog eventLog, uint limit)
        {
            if (limit == 0)
            {
                throw new ArgumentException("Limit can not be zero");
            }
            _eventLog = eventLog;
            _eventLog.EventLogChanged += () =>
            {
                EventLogChanged?.Invoke();
            };
            _limit = limit;
        }
        public int Count
        {
            get { lock(_lock)
                    return _eventLog.Count; }
        }

        public IEnumerable<IEvent> GetEvents() => _eventLog.GetEvents();

        public void Record(IEvent @event)
        {
            lock (_lock)
            {
                // Index 0 is the event with the earliest OccurredAt, which is not necessarily the
                // oldest one inserted. With a limit of 256 and 256 events stored, one event is
                // removed and the new one is added, leaving 256, and every removal raises
                // EventLogChanged.
                while (_eventLog.Count >= _limit)
                {
                    _eventLog.RemoveAt(0);
                }

                _eventLog.Record(@event);
            }
        }

        public void Dispose()
        {
            EventLogChanged = null;
            _eventLog.Dispose();
        }
    }
}
