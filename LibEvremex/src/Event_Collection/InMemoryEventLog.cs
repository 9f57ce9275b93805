/*
 * Keeps events in memory, ordered by OccurredAt. It raises EventLogChanged after each Record,
 * RemoveAt and Clear, while Dispose drops all handlers first and then empties the log silently.
 */
using System;
using System.Collections.Generic;

namespace LibEvremex.Event_Collection
{
    public class InMemoryEventLog : IMutableEventLog
    {
        public event Action EventLogChanged;
        private readonly SortedList<DateTime, IEvent> _events = new SortedList<DateTime, IEvent>();
        public int Count => _events.Count;

        public IEnumerable<IEvent> GetEvents()
        {
            return _events.Values;
        }

        public void Record(IEvent @event)
        {
            // SortedList.Add throws ArgumentException if an event with the same OccurredAt is
            // already stored, and in that case no change event is raised.
            _events.Add(@event.OccurredAt, @event);
            EventLogChanged?.Invoke();
        }

        public void RemoveAt(int index)
        {
            _events.RemoveAt(index);
            EventLogChanged?.Invoke();
        }
        
        public void Clear()
        {
            _events.Clear();
            EventLogChanged?.Invoke();
        }

        public void Dispose()
        {
            EventLogChanged = null;
            _events.Clear();
        }
    }
}
