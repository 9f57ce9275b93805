using System;

namespace LibEvremex.Event_Collection
{
    /// <summary>
    /// Getters only, so a reader of the log cannot alter an event through this contract.
    /// </summary>
    public interface IEvent
    {
        /// The displayable message that give a high-level description of the event.
        string Title { get; }
        /// More detailed information about the event, usefull when troubleshooting
        string Description { get; }
        /// The timestamp of when the event occured.
        DateTime OccurredAt { get; }
        /// The severity of the event
        ESeverity Severity { get; }
    }
}
