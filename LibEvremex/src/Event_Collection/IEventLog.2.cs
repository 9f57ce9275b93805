/*
 * Defines a disposable event log that records events, enumerates them and signals each change.
 */
using System;
using System.Collections.Generic;

namespace LibEvremex.Event_Collection
{
    public interface IEventLog : IDisposable
    {
        event Action EventLogChanged;

        int Count { get; }

        void Record(IEvent @event);

        IEnumerable<IEvent> GetEvents();
    }
}
