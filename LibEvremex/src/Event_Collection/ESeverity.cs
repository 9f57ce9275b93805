/*
 * Severity levels in steps of ten; a higher value means a more severe incident.
 */
namespace LibEvremex.Event_Collection
{
    public enum ESeverity : uint
    {
        NoIncident = 10,
        MinorIncident = 20,
        MajorIncident = 30,
        CriticalIncident = 40
    }
}
