using System.Collections.Generic;
using System.Linq;

namespace SmartControl.Controller_MagShift_Shared.Models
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
            /// All possible button outputs, straightforward from 1 to 128.
            /// </summary>
            public static List<ButtonOutput> Buttons => Enumerable.Range(1, 128).Select(n => new ButtonOutput((byte) n)).ToList();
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
                // Span(83, 16) covers 83 to 98 and Span(104, 12) covers 104 to 115. The byte cast
                // keeps only the low eight bits, so a code above 255 would wrap without error. A
                // count of 0 gives an empty list, and a negative count throws. Every call creates
                // new KeyboardOutput objects, so each property read returns a fresh list. The
                // spans joined by Union don't overlap, so Union here acts as an ordered join.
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
                Span(83, 16).Union(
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
            /// this list shall always match up with MediaOutput.MediaKeys.
            /// </summary>
            public static List<MediaOutput> Keys => (from MediaOutput.MediaKeys key in System.Enum.GetValues(typeof(MediaOutput.MediaKeys)) select new MediaOutput(key)).ToList();
        }
    }
}
