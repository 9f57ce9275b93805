/*
 * Stores one clutch's settings: id, output type, axis and scale, bottom and top deadzones, and a
 * response spline. The id constructor builds a default spline and then fills defaults, while the
 * parameterless constructor leaves everything unset with Spline null. Equals compares every
 * setting including the spline, and ToString prints them on two lines.
 */
using System;
using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Lib;

namespace LibEvremex.Sim_Wheel_One
{
    [Serializable]
    public class Clutch
    {
        /// <summary>
        /// The spline must exist before LoadDefaultSettings, because that method resets each spline
        /// segment through the indexer.
        /// </summary>
        public Clutch(EClutchId clutchId)
        {
            ClutchId = clutchId;
            Spline = ClutchSpline.CreateDefault();
            LoadDefaultSettings();
        }

        /// <summary>
        /// Spline stays null here, so LoadDefaultSettings or Equals would throw until a spline is
        /// assigned.
        /// </summary>
        public Clutch()
        {
        }

        public ClutchSpline Spline { get; set; }

        public EClutchId ClutchId { get; set; }

        public EClutchOutputType OutputType { get; set; }
        public byte OutputAxis { get; set; }
        public ushort OutputScale { get; set; }

        public EDeadzoneType DeadzoneBottomType { get; set; }
        public EDeadzoneType DeadzoneTopType { get; set; }
        public ushort DeadzoneBottom { get; set; }
        public ushort DeadzoneTop { get; set; }

        public override bool Equals(object? obj)
        {
            if (obj is not Clutch item)
            {
                return false;
            }

            // Calls Spline.Equals on this instance's spline, so a null Spline on this side throws
            // instead of returning false.
            return ClutchId == item.ClutchId
                   && OutputType == item.OutputType
                   && OutputAxis == item.OutputAxis
                   && OutputScale == item.OutputScale
                   && DeadzoneBottomType == item.DeadzoneBottomType
                   && DeadzoneTopType == item.DeadzoneTopType
                   && DeadzoneBottom == item.DeadzoneBottom
                   && DeadzoneTop == item.DeadzoneTop
                   && Spline.Equals(item.Spline);
        }

        public override string ToString()
        {
            return
                $"{ClutchId}" +
                $" DZ[b={DeadzoneBottomType.GetDescription()}:{DeadzoneBottom}" +
                $" t={DeadzoneTopType.GetDescription()}:{DeadzoneTop}]" +
                $"] [AXIS={OutputAxis},SCALE={OutputScale},TYPE={OutputType.GetDescription()}]" +
                $"\r\n -- {Spline}";
        }

        public void LoadDefaultSettings()
        {
            // The axis defaults to the numeric value of ClutchId.
            OutputAxis = (byte)ClutchId;
            DeadzoneBottomType = EDeadzoneType.FullScale;
            DeadzoneTopType = EDeadzoneType.FullScale;
            OutputType = EClutchOutputType.Analog;
            // Deadzones are 5% and 95% of the 16-bit range, rounded up: 65535*5/100.0 = 3276.75
            // gives 3277, and 65535*95/100.0 = 62258.25 gives 62259.
            DeadzoneBottom = (ushort)Math.Ceiling(65535 * 5 / 100.0);
            DeadzoneTop = (ushort)Math.Ceiling(65535 * 95 / 100.0);
            OutputScale = 65535;

            // Assumes the spline has a segment for each ESplineSegmentIndex value; otherwise the
            // indexer throws.
            EnumHelpers.ForEach<ESplineSegmentIndex>(splineSegmentIndex => Spline[splineSegmentIndex].LoadDefaultSettings());
        }
    }
}
