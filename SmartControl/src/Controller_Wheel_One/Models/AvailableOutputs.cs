using System;
using System.Collections.Generic;
using System.Linq;
using LibEvremex.Sim_Wheel_One.Enum;

namespace SmartControl.Controller_Wheel_One.Models
{
    /// <summary>
    /// A static class defining which peripheral types and which corresponding outputs we know of.
    /// This list is used to build the select list in the frontend application.
    /// </summary>
    public static class AvailableOutputs
    {
        /// <summary>
        /// All possible outputs for a joystick peripheral.
        /// </summary>
        public static class Joystick
        {
            /// <summary>
            /// All possible button outputs, straightforward from 0 to 127.
            /// </summary>
            public static List<ButtonOutput> Buttons => Enumerable.Range(0, 128).Select(n => new ButtonOutput((byte) n)).ToList();

            /// <summary>
            /// All available hat switch outputs. Here we can't afford to be too generic,
            /// offering users the freedom to map for example an unused axis on a specific
            /// hat switch, because this would just cause 16 HatSwitches, 16 different axes,
            /// 4 directions on each, that's 1024 enumerations.
            /// Because these enumerations are bound to a labeled easy-to-select list
            /// its permutations must be kept as low as possible. This isn't a problem
            /// because hat switches are nothing more than rotational sensors with a
            /// given set of host axes. They're limited with respect to the amount of
            /// switches they offer and can't just be used for any old thing.
            /// </summary>
            public static List<HatSwitchOutput> HatSwitches => new List<HatSwitchOutput>
            {
                new HatSwitchOutput(EHatSwitchId.First, EHatswitchDirection.Up),
                new HatSwitchOutput(EHatSwitchId.First, EHatswitchDirection.Right),
                new HatSwitchOutput(EHatSwitchId.First, EHatswitchDirection.Down),
                new HatSwitchOutput(EHatSwitchId.First, EHatswitchDirection.Left),
                new HatSwitchOutput(EHatSwitchId.Second, EHatswitchDirection.Up),
                new HatSwitchOutput(EHatSwitchId.Second, EHatswitchDirection.Right),
                new HatSwitchOutput(EHatSwitchId.Second, EHatswitchDirection.Down),
                new HatSwitchOutput(EHatSwitchId.Second, EHatswitchDirection.Left),
                new HatSwitchOutput(EHatSwitchId.Third, EHatswitchDirection.Up),
                new HatSwitchOutput(EHatSwitchId.Third, EHatswitchDirection.Right),
                new HatSwitchOutput(EHatSwitchId.Third, EHatswitchDirection.Down),
                new HatSwitchOutput(EHatSwitchId.Third, EHatswitchDirection.Left),
                new HatSwitchOutput(EHatSwitchId.Fourth, EHatswitchDirection.Up),
                new HatSwitchOutput(EHatSwitchId.Fourth, EHatswitchDirection.Right),
                new HatSwitchOutput(EHatSwitchId.Fourth, EHatswitchDirection.Down),
                new HatSwitchOutput(EHatSwitchId.Fourth, EHatswitchDirection.Left),
            };
            
        }

        /// <summary>
        /// All possible outputs for a keyboard peripheral.
        /// </summary>
        public static class Keyboard
        {
            /// <summary>
            /// Because we take scan codes as they are assigned by the USB HID standard to describe keys,
            /// we can make a simple set of ranges of keys, most of which occupy a logical sequence of their own.
            /// </summary>
            private static List<KeyboardOutput> Span(in int firstScanCode, in int count)
            {
                // Enumerable.Range yields firstScanCode through firstScanCode + count - 1, so
                // Span(4, 26) covers 4 to 29 (0x04 to 0x1D), Span(30, 10) covers 30 to 39 and
                // Span(83, 17) covers 83 to 99. The byte cast keeps only the low eight bits, so a
                // code above 255 would wrap without any error. A count of 0 gives an empty list,
                // and a negative count throws. The spans joined by Union never overlap, so no
                // entry is dropped and entries keep the order of the arguments.
                return Enumerable.Range(firstScanCode, count).Select(n => new KeyboardOutput((byte) n)).ToList();
            }
            
            /// <summary>
            /// Alphanumeric keys, and the digits, the way they're sequenced in the HID standard, straight from 0x04 to 0x1d.
            /// </summary>
            public static List<KeyboardOutput> Alphanumeric => Span(4, 26).Union(Span(30, 10)).ToList();
            
            /// <summary>
            /// Numeric keypad, which doesn't follow the same sequence as the alphanumeric keys, however, is straightforward.
            /// The NumLock key comes first, followed by the other numpad keys and two more ranges.
            /// </summary>
            public static List<KeyboardOutput> Numpad => 
                Span(83, 17).Union(
                Span(103, 1)).Union(
                Span(182, 2)).ToList();

            /// <summary>
            /// Function keys F1 through F24. These keys at first seem to defy the general wisdom of straight and logically positioned layout,
            /// however, a closer study of how scan codes are made builds this list out of two simple spans.
            /// </summary>
            public static List<KeyboardOutput> FunctionKeys => Span(58, 12).Union(Span(104, 12)).ToList();

            /// <summary>
            /// Keys that only require push & release, that don't require any chords or modifers to achieve their effect are claimed here.
            /// </summary>
            public static List<KeyboardOutput> Other => Span(40, 18).ToList();

            /// <summary>
            /// Keys that belong to the navigation cluster: the area above the arrow keys and to the right of the regular QWERTY area,
            /// centered around the ⇲ Delete and ⤶ End keys.
            /// </summary>
            public static List<KeyboardOutput> NavigationCluster => Span(70, 13).ToList();
        }

        /// <summary>
        /// All possible outputs for a media controller.
        /// </summary>
        public static class Media
        {
            /// <summary>
            /// All possible media controller outputs. Easily generated from the enum
            /// this list shall always match up with EConsumerKey.
            /// </summary>
            public static List<ConsumerMediaOutput> Keys => Enum.GetValues(typeof(ConsumerMediaOutput.EConsumerKey)).Cast<ConsumerMediaOutput.EConsumerKey>().Select(key => new ConsumerMediaOutput(key)).ToList();
        }

        /// <summary>
        /// All possible outputs for a mouse peripheral.
        /// </summary>
        public static class Mouse
        {
            /// <summary>
            /// All possible outputs of a mouse pointing control (2D sensor): one output
            /// for every combination of axis and speed.
            /// </summary>
            public static List<MouseMoveOutput> Movements
            {
                // The list is built anew on every read. Callers may change the returned list
                // without affecting later reads, but each read repeats the enum scans and
                // allocations.
                get
                {
                    // Enum.GetValues returns members sorted by their numeric value, not by
                    // declaration order, and that sets the order of speeds within each axis.
                    var speedValues = Enum.GetValues(typeof(MouseMoveOutput.ESpeed)).Cast<MouseMoveOutput.ESpeed>().ToList();
                    var axes = Enum.GetValues(typeof(EMouseAxis)).Cast<EMouseAxis>().ToList();
                    // Capacity is the exact product of both counts, e.g. 2 axes with 3 speeds give
                    // 6, so adding never reallocates.
                    var outputs = new List<MouseMoveOutput>(speedValues.Count * axes.Count);
                    // Axis is the outer loop, so every speed of the first axis comes before any
                    // entry of the next axis in the returned list.
                    axes.ForEach(axis =>
                    {
                        // Each MouseMoveOutput pairs one axis with one speed, and no pairing of
                        // the two enums is skipped.
                        speedValues.ForEach(speed => { outputs.Add(new MouseMoveOutput(axis, speed)); });
                    });
                    return outputs;
                }
            }
            
            /// <summary>
            /// All possible button outputs, standard button counter like every mouse has.
            /// </summary>
            public static List<MouseButtonOutput> Buttons => new List<MouseButtonOutput>
            {
                new MouseButtonOutput(EMouseButton.Primary),
                new MouseButtonOutput(EMouseButton.Secondary),
                new MouseButtonOutput(EMouseButton.Middle)
            };
        }
    }
}
