/*
 * Five segment indexes; Segment1 is 0, so the index is the segment number minus 1.
 */
namespace LibEvremex.Sim_Wheel_One.Enum;

public enum ESplineSegmentIndex : byte
{
    Segment1    = 0,
    Segment2    = 1,
    Segment3    = 2,
    Segment4    = 3,
    Segment5    = 4,
}
