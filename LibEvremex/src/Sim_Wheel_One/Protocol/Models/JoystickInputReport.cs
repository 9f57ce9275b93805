/*
 * Holds one decoded joystick input report: eight 16-bit axes, a button bit array, four hat
 * switches, the active layer, and a set of raw signed clutch and shifter readings. Setters are
 * internal, so code in this library fills the values and everyone else only reads them. GetAxis
 * gives index-based access to the axes. ToString builds a one-line summary that uses the enum
 * descriptions and lists pressed buttons by index.
 */
using System;
using System.Collections;
using System.Text;
using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One.Enum;

namespace LibEvremex.Sim_Wheel_One.Protocol.Models
{
    public class JoystickInputReport
    {
        public JoystickInputReport()
        {
            // Raw is created here so that it is not null before the report is filled.
            Raw = new RawData();
        }

        public EReportId ReportId => EReportId.JoystickInput;

        public ushort X { get; internal set; }

        public ushort Y { get; internal set; }

        public ushort Z { get; internal set; }

        public ushort Rx { get; internal set; }

        public ushort Ry { get; internal set; }

        public ushort Rz { get; internal set; }

        public ushort Slider0 { get; internal set; }

        public ushort Slider1 { get; internal set; }

        public BitArray Buttons { get; internal set; }

        public EHatswitchDirection HatSwitch0 { get; internal set; }

        public EHatswitchDirection HatSwitch1 { get; internal set; }

        public EHatswitchDirection HatSwitch2 { get; internal set; }

        public EHatswitchDirection HatSwitch3 { get; internal set; }

        public ELayer Layer { get; internal set; }

        public RawData Raw { get; internal set; }

        /// <summary>
        /// Maps index 0 to 7 in the order X, Y, Z, Rx, Ry, Rz, Slider0, Slider1; any other index
        /// throws an ArgumentException.
        /// </summary>
        public ushort GetAxis(in int axisIndex)
        {
            return axisIndex switch
            {
                0 => X,
                1 => Y,
                2 => Z,
                3 => Rx,
                4 => Ry,
                5 => Rz,
                6 => Slider0,
                7 => Slider1,
                _ => throw new ArgumentException("axisIndex"),
            };
        }

        public override string ToString()
        {
            return $"input[{EnumExtensions.GetDescription(Layer)}]<axis({X},{Y},{Z}) rot({Rx},{Ry},{Rz}) slider({Slider0},{Slider1}) btn({BitArrayToString(Buttons)}) hat({EnumExtensions.GetDescription(HatSwitch0)} {EnumExtensions.GetDescription(HatSwitch1)} {EnumExtensions.GetDescription(HatSwitch2)} {EnumExtensions.GetDescription(HatSwitch3)}) raw({Raw})>";
        }

        /// <summary>
        /// Lists the indices of set bits separated by spaces, for example "0 3" when only buttons 0
        /// and 3 are pressed, and returns "none" when no bit is set.
        /// </summary>
        private static string BitArrayToString(in BitArray bitArray)
        {
            StringBuilder stringBuilder = new StringBuilder(bitArray.Count);
            for (int i = 0; i < bitArray.Count; i++)
            {
                if (bitArray[i])
                {
                    stringBuilder.Append(i);
                    stringBuilder.Append(" ");
                }
            }
            // Trim drops the space appended after the last index.
            string text = stringBuilder.ToString().Trim();
            if (!string.IsNullOrEmpty(text))
            {
                return text;
            }
            return "none";
        }

        public class RawData
        {
            public short LeftClutchX { get; internal set; }

            public short LeftClutchY { get; internal set; }

            public short RightClutchX { get; internal set; }

            public short RightClutchY { get; internal set; }

            public short LeftShifterX { get; internal set; }

            public short LeftShifterY { get; internal set; }

            public short RightShifterX { get; internal set; }

            public short RightShifterY { get; internal set; }

            public override string ToString()
            {
                return $"<clutch_left({LeftClutchX},{LeftClutchY}) clutch_right({RightClutchX},{RightClutchY}) shifter_left({LeftShifterX},{LeftShifterY}) shifter_right({RightShifterX},{RightShifterY})>";
            }
        }
    }
}
