/*
 * Ranks incident severity in steps of ten, from 10 to 40.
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
