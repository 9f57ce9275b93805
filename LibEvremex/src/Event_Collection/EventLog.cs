/*
 * Holds the single shared event log, kept in memory and capped at 256 events.
 */
namespace LibEvremex.Event_Collection
{
    public static class EventLog
    {
        public static IEventLog Instance { get; } = new LimitedSizeEventLog(new InMemoryEventLog(), 256);
    }
}
