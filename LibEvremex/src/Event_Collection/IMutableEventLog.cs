/*
 * Extends the event log with removal by index and clearing.
 */
using System;

namespace LibEvremex.Event_Collection
{
    public interface IMutableEventLog : IEventLog, IDisposable
    {
        void RemoveAt(int index);

        void Clear();
    }
}
