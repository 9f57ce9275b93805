/*
 * A disposable log that records events, counts them, lists them and signals each change, plus a
 * mutable variant that can also remove one entry or clear all of them.
 */
using System;
using System.Collections.Generic;

namespace LibEvremex.Event_Collection
{
    public interface IEventLog : IDisposable
    {
        int Count { get; }

        event Action EventLogChanged;
        void Record(IEvent @event);
        IEnumerable<IEvent> GetEvents();
    }

    public interface IMutableEventLog : IEventLog
    {
        void RemoveAt(int index);
        void Clear();
    }
}
