/*
 * Represents a clutch response curve as a list of segments, each holding a start position and four
 * float coefficients. Segments are looked up by ESplineSegmentIndex, using the enum value as the
 * list position. CreateDefault adds one zeroed segment per enum value, and each segment's
 * LoadDefaultSettings gives it a start at index times 20 percent with only coefficient B set.
 * Equality is compared segment by segment in list order.
 */
using System;
using System.Collections.Generic;
using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Lib;

namespace LibEvremex.Sim_Wheel_One
{
    [Serializable]
    public class ClutchSpline
    {
        /// <summary>
        /// Serialized as a Segments element with one Segment child per entry.
        /// </summary>
        [System.Xml.Serialization.XmlArray("Segments"), System.Xml.Serialization.XmlArrayItem("Segment")]
        public List<Segment> Segments { get; set; } = new();

        /// <summary>
        /// Uses the enum value as a list position, so the list must be ordered by index. A value
        /// past the end throws ArgumentOutOfRangeException from the List.
        /// </summary>
        public Segment this[ESplineSegmentIndex index] => Segments[(byte)index];

        /// <summary>
        /// All segments start at zero; they get their range starts only when LoadDefaultSettings
        /// runs on each one, as Clutch does.
        /// </summary>
        public static ClutchSpline CreateDefault()
        {
            var spline = new ClutchSpline();
            EnumHelpers.ForEach<ESplineSegmentIndex>(index =>
                spline.Segments.Add(new(index, 0, 0, 0, 0, 0))
            );
            return spline;
        }

        /// <summary>
        /// Throws ArgumentException, with "index" as the message, when the index has no segment.
        /// Otherwise it overwrites the segment's fields in place.
        /// </summary>
        public void Update(ESplineSegmentIndex index, ushort rangeStart, float a, float b, float c, float d)
        {
            if ((byte)index >= Segments.Count)
            {
                throw new ArgumentException(nameof(index));
            }

            // Segment is a class, so edits to this reference change the entry stored in the list.
            var segment = this[index];
            segment.RangeStart = rangeStart;
            segment.A = a;
            segment.B = b;
            segment.C = c;
            segment.D = d;
        }

        public override bool Equals(object? obj)
        {
            if (obj is not ClutchSpline spline)
                return false;

            // The count check keeps the loop below from indexing past the shorter list.
            if (Segments.Count != spline.Segments.Count)
            {
                return false;
            }

            // Order-sensitive: the same segments in a different order are not equal.
            for (int i = 0; i < Segments.Count; ++i)
            {
                Segment b = Segments[i];
                Segment a = spline.Segments[i];
                if (!b.Equals(a))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// One piece of the spline: the position where it starts and four coefficients.
        /// </summary>
        public class Segment
        {
            public Segment()
            {
            }

            public Segment(ESplineSegmentIndex index, ushort rangeStart, float a, float b, float c, float d)
            {
                Index = index;
                RangeStart = rangeStart;
                A = a;
                B = b;
                C = c;
                D = d;
            }

            public ESplineSegmentIndex Index { get; set; }
            public ushort RangeStart { get; set; }
            public float A { get; set; }
            public float B { get; set; }
            public float C { get; set; }
            public float D { get; set; }

            public void LoadDefaultSettings()
            {
                // Starts are spaced 20 percent apart: index 0 gives 0%, 1 gives 20% and 2 gives
                // 40% before conversion to a raw value.
                RangeStart = Conversions.PercentageToRawValue((byte)Index * 20);
                A = 0;
                // Only B is non-zero in the default segment.
                B = 1;
                C = 0;
                D = 0;
            }

            public override bool Equals(object? obj)
            {
                if (obj is not Segment segment)
                    return false;

                // The coefficients use float.Equals, which is exact and also treats NaN as equal
                // to NaN.
                return Index == segment.Index && RangeStart == segment.RangeStart &&
                       A.Equals(segment.A) && B.Equals(segment.B) && C.Equals(segment.C) && D.Equals(segment.D);
            }

            public override string ToString()
            {
                // Prints the coefficients in order, followed by the start position.
                return $"[{Index.GetDescription()}({A}, {B}, {C}, {D})(>={RangeStart})]";
            }
        }
    }
}
