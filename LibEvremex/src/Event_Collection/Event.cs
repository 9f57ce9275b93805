/*
 * Represents one log entry that cannot change after construction, with named factories that fix
 * its severity so callers only supply a title, a description and an optional time. Each
 * two-argument factory forwards to its three-argument twin with DateTime.Now, and that twin calls
 * the constructor. The properties have private setters, and nothing in the class changes them
 * afterwards. The event log classes store these entries and order them by OccurredAt.
 */
using System;

namespace LibEvremex.Event_Collection
{
    public sealed class Event : IEvent
    {
        public string Title { get; private set; }
        public string Description { get; private set; }
        public DateTime OccurredAt { get; private set; }
        public ESeverity Severity { get; private set; }

        public Event(string title, string description, DateTime occurredAt, ESeverity severity)
        {
            Title = title;
            Description = description;
            OccurredAt = occurredAt;
            Severity = severity;
        }
        
        public static IEvent CriticalIncident(string title, string description)
        {
            // DateTime.Now is local time, so these events only sort correctly beside
            // caller-supplied times that are also local.
            return CriticalIncident(title, description, DateTime.Now);
        }
        
        public static IEvent CriticalIncident(string title, string description, DateTime occurredAt)
        {
            return new Event(title, description, occurredAt, ESeverity.CriticalIncident);
        }
        
        
        public static IEvent MajorIncident(string title, string description)
        {
            return MajorIncident(title, description, DateTime.Now);
        }
        
        public static IEvent MajorIncident(string title, string description, DateTime occurredAt)
        {
            return new Event(title, description, occurredAt, ESeverity.MajorIncident);
        }
        
        
        public static IEvent MinorIncident(string title, string description)
        {
            return MinorIncident(title, description, DateTime.Now);
        }
        
        public static IEvent MinorIncident(string title, string description, DateTime occurredAt)
        {
            return new Event(title, description, occurredAt, ESeverity.MinorIncident);
        }
        
        
        public static IEvent Generic(string title, string description)
        {
            return Generic(title, description, DateTime.Now);
        }
        
        /// <summary>
        /// Generic is the only factory that produces ESeverity.NoIncident, for entries that are not
        /// incidents.
        /// </summary>
        public static IEvent Generic(string title, string description, DateTime occurredAt)
        {
            return new Event(title, description, occurredAt, ESeverity.NoIncident);
        }
    }
}
