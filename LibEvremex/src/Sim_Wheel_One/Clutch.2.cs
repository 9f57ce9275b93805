/*
 * Stores one clutch's output settings and its response curve, a spline of segments that each hold
 * a range start and four coefficients A to D. The class is serializable to XML. Clutch(clutchId)
 * builds a default spline and then fills in the defaults, while the parameterless constructor
 * leaves Spline unset for the serializer to fill. Equality is value based over all settings and
 * every segment in order.
 */
using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Lib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace LibEvremex.Sim_Wheel_One
{
    [Serializable]
    public class Clutch
    {
        public ClutchSpline Spline { get; set; }
        public EClutchId ClutchId { get; set; }
        public EClutchOutputType OutputType { get; set; }
        public byte OutputAxis { get; set; }
        public UInt16 OutputScale { get; set; }
        public EDeadzoneType DeadzoneBottomType { get; set; }
        public EDeadzoneType DeadzoneTopType { get; set; }
        public UInt16 DeadzoneBottom { get; set; }
        public UInt16 DeadzoneTop { get; set; }

        public Clutch(EClutchId clutchId)
        {
            // Spline must exist before LoadDefaultSettings runs, because that method writes into
            // its segments.
            ClutchId = clutchId;
            Spline = ClutchSpline.CreateDefault();
            LoadDefaultSettings();
        }

        public Clutch()
        { }

        public override bool Equals(object obj)
        {
            if (!(obj is Clutch n))
                return false;

            return ClutchId == n.ClutchId &&
                OutputType == n.OutputType &&
                OutputAxis == n.OutputAxis &&
                OutputScale == n.OutputScale &&
                DeadzoneBottomType == n.DeadzoneBottomType &&
                DeadzoneTopType == n.DeadzoneTopType &&
                DeadzoneBottom == n.DeadzoneBottom &&
                DeadzoneTop == n.DeadzoneTop &&
                Spline.Equals(n.Spline);
        }

        public override string ToString()
        {
            return $"{ClutchId} DZ[b={DeadzoneBottomType.GetDescription()}:{DeadzoneBottom} t={DeadzoneTopType.GetDescription()}:{DeadzoneTop}]] [AXIS={OutputAxis},SCALE={OutputScale},TYPE={OutputType.GetDescription()}]\r\n -- {Spline}";
        }

        /// <summary>
        /// OutputAxis defaults to the clutch id's numeric value. The deadzones are 5% and 95% of
        /// 65535, rounded up: 65535*5/100.0 = 3276.75 gives 3277, and 65535*95/100.0 = 62258.25
        /// gives 62259.
        /// </summary>
        public void LoadDefaultSettings()
        {
            OutputAxis = (byte)(ClutchId);
            DeadzoneBottomType = EDeadzoneType.FullScale;
            DeadzoneTopType = EDeadzoneType.FullScale;
            OutputType = EClutchOutputType.Analog;
            DeadzoneBottom = (ushort)Math.Ceiling(ushort.MaxValue * 5 / 100.0);
            DeadzoneTop = (ushort)Math.Ceiling(ushort.MaxValue * 95 / 100.0);
            OutputScale = 65535;
            // Resets each segment through the indexer, which needs Segments to hold an entry at
            // every ESplineSegmentIndex position, as CreateDefault builds.
            EnumHelpers.ForEach<ESplineSegmentIndex>(splineSegmentIndex =>
            {
                this.Spline[splineSegmentIndex].LoadDefaultSettings();
            });
        }
    }

    [Serializable]
    public class ClutchSpline
    {

        [XmlArray("Segments")]
        [XmlArrayItem("Segment")]
        public List<Segment> Segments { get; set; } = new List<Segment>();

        /// <summary>
        /// The enum's numeric value is used as the list position, so Segments must be kept in index
        /// order; a value past the end throws from List.
        /// </summary>
        public Segment this[ESplineSegmentIndex index]
        {
            get { return this.Segments[(byte)index]; }
        }

        public static ClutchSpline CreateDefault()
        {
            ClutchSpline spline = new ClutchSpline();
            // Adds one zeroed segment for each enum value, in the order that ForEach visits them.
            EnumHelpers.ForEach<ESplineSegmentIndex>(index =>
            {
                spline.Segments.Add(new Segment(index, 0, 0, 0, 0, 0));
            });
            return spline;
        }

        public void Update(ESplineSegmentIndex index, UInt16 rangeStart, float a, float b, float c, float d)
        {
            // Checks the index before the indexer would throw an out of range exception.
            if ((byte)index >= this.Segments.Count)
            {
                throw new ArgumentException(nameof(index));
            }
            // Segment is a class, so setting its properties changes the stored segment in place.
            var segment = this[index];
            segment.RangeStart = rangeStart;
            segment.A = a;
            segment.B = b;
            segment.C = c;
            segment.D = d;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is ClutchSpline n))
                return false;

            // Two splines are equal only when they have the same count and pairwise equal segments
            // in the same order.
            if (Segments.Count != n.Segments.Count)
            {
                return false;
            }

            for (int i = 0; i < Segments.Count; i++)
            {
                var ownSegment = Segments[i];
                var otherSegment = n.Segments[i];
                if (!ownSegment.Equals(otherSegment))
                {
                    return false;
                }
            }
            return true;
        }

        public class Segment
        {
            public ESplineSegmentIndex Index { get; set; }
            public UInt16 RangeStart { get; set; }
            public float A { get; set; }
            public float B { get; set; }
            public float C { get; set; }
            public float D { get; set; }

            public Segment()
            {
            }

            public Segment(ESplineSegmentIndex index, UInt16 rangeStart, float a, float b, float c, float d)
            {
                Index = index;
                RangeStart = rangeStart;
                A = a;
                B = b;
                C = c;
                D = d;
            }

            public void LoadDefaultSettings()
            {
                // Range starts step by 20 percent per index: index 0 starts at 0 percent and index
                // 2 at PercentageToRawValue(40).
                RangeStart = Conversions.PercentageToRawValue((byte)Index * 20);
                A = 0;
                B = 1;
                C = 0;
                D = 0;
            }

            public override bool Equals(object obj)
            {
                if (!(obj is Segment n))
                    return false;

                if (Index != n.Index)
                    return false;
                if (RangeStart != n.RangeStart)
                    return false;
                // The coefficients are compared with float.Equals, so only exact matches count,
                // and NaN equals NaN here.
                if (!A.Equals(n.A))
                    return false;
                if (!B.Equals(n.B))
                    return false;
                if (!C.Equals(n.C))
                    return false;
                if (!D.Equals(n.D))
                    return false;
                return true;
            }

            public override string ToString()
            {
                return $"[{Index.GetDescription()}({A}, {B}, {C}, {D})(>={RangeStart})]";
            }
        }
    }
}
