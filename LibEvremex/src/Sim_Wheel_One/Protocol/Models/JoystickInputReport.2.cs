/*
 * Holds one decoded joystick report: eight unsigned axes, a button bit array, four hat switches,
 * the active layer and signed raw clutch and shifter readings. Setters are internal, so values are
 * filled inside the library and only read elsewhere. ToString renders the whole state on one line,
 * using enum descriptions, a list of pressed button indices and the raw block.
 */
using System;
using System.Collections;
using System.Text;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Framework;

namespace LibEvremex.Sim_Wheel_One.Protocol.Models
{
    /// <summary>
    /// Joystick input report
    /// </summary>
    public class JoystickInputReport
    {
        /// <summary>
        /// Constant for every instance, not read from the data.
        /// </summary>
        public EReportId ReportId => EReportId.JoystickInput;

        // axes
        public ushort X { get; internal set; }
        public ushort Y { get; internal set; }
        public ushort Z { get; internal set; }
        public ushort RX { get; internal set; }
        public ushort RY { get; internal set; }
        public ushort RZ { get; internal set; }
        public ushort Slider0 { get; internal set; }
        public ushort Slider1 { get; internal set; }
        /// <summary>
        /// Indexes 0 to 7 map in order to X, Y, Z, RX, RY, RZ, Slider0 and Slider1, so a loop over
        /// eight axes can use it; any other index throws ArgumentException.
        /// </summary>
        public ushort GetAxis(in int axisIndex)
        {
            switch (axisIndex)
            {
                case 0: return X;
                case 1: return Y;
                case 2: return Z;
                case 3: return RX;
                case 4: return RY;
                case 5: return RZ;
                case 6: return Slider0;
                case 7: return Slider1;
            }

            throw new ArgumentException("axisIndex");
        }

        // Buttons
        public BitArray Buttons { get; internal set; }

        // Hat switches
        public EHatswitchDirection HatSwitch0 { get; internal set; }
        public EHatswitchDirection HatSwitch1 { get; internal set; }
        public EHatswitchDirection HatSwitch2 { get; internal set; }
        public EHatswitchDirection HatSwitch3 { get; internal set; }

        // Other states
        public ELayer Layer { get; internal set; }

        public RawData Raw { get; internal set; }
        /// <summary>
        /// Raw is created here so its fields start at zero and can be set one by one.
        /// </summary>
        public JoystickInputReport()
        {
            Raw = new RawData();
        }

        public override string ToString()
        {
            return $"input[{Layer.GetDescription()}]<axis({X},{Y},{Z}) rot({RX},{RY},{RZ}) slider({Slider0},{Slider1}) btn({BitArrayToString(Buttons)}) hat({HatSwitch0.GetDescription()} {HatSwitch1.GetDescription()} {HatSwitch2.GetDescription()} {HatSwitch3.GetDescription()}) raw({Raw})>";
        }

        /// <summary>
        /// Lists the indices of set bits separated by spaces and trims the trailing space: bits 0
        /// and 3 set give "0 3", and no set bits give "none".
        /// </summary>
        private static string BitArrayToString(in BitArray bitArray)
        {
            var sb = new StringBuilder(bitArray.Count);
            for (int i = 0; i < bitArray.Count; i++)
            {
                if (bitArray[i])
                {
                    sb.Append(i);
                    sb.Append(" ");
                }
            }

            var result = sb.ToString().Trim();

            return string.IsNullOrEmpty(result) ? "none" : result;
        }

        /// <summary>
        /// These readings are signed shorts, unlike the unsigned axes above, and are kept as
        /// separate values for each control.
        /// </summary>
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
