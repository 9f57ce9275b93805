/*
 * Describes a recorded event: its title, description, occurrence time and severity.
 */
using System;

namespace LibEvremex.Event_Collection
{

    public interface IEvent
    {
        string Title { get; }

        string Description { get; }

        DateTime OccurredAt { get; }

        ESeverity Severity { get; }
    }
}
