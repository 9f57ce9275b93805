/*
 * Represents a keyboard key output as one 16-bit Value, with the modifier mask in the high byte
 * and the key code in the low byte. The constructors pack the two parts into Value, and Modifiers
 * and KeyCode unpack them. Equality and the display name use only the key code.
 */
using System;
using SmartControl.Hid.Keyboard;

namespace SmartControl.Controller_MagShift_Shared.Models
{
    public class KeyboardOutput : Output
    {
        public override OutputType Type => OutputType.Keyboard;

        public KeyboardOutput(ushort outputWithModifierMasks) : this(
            (EModifierMasks) (outputWithModifierMasks >> 8), // high byte
            (byte) outputWithModifierMasks)  // low byte
        { }
        
        public KeyboardOutput(byte output) : this(EModifierMasks.None, output)
        { }

        public KeyboardOutput(EModifierMasks modifiers, byte output)
        {
            Value = (ushort) ((byte) modifiers << 8 | output);
        }

        public EModifierMasks Modifiers
        {
            get => (EModifierMasks) (Value >> 8);
        }

        public byte KeyCode
        {
            get => (byte) Value;
        }

        public override string ToString()
        {
            return Scancodes.GetName(KeyCode);
        }

        /// <summary>
        /// Equality ignores modifiers, so a key with any modifiers set compares equal to the same
        /// key without them.
        /// </summary>
        public override ushort ValueForComparison => KeyCode;

        public static ushort KeyCodeOf(char character, EModifierMasks modifiers = EModifierMasks.None)
        {
            // Maps 'a' to 0x04 and each later letter one higher; for example, 'c' gives 0x06.
            return KeyCodeOf((byte)(0x04 + character - 'a'), modifiers);
        }

        public static ushort KeyCodeOf(byte scanCode, EModifierMasks modifiers = EModifierMasks.None)
        {
            return (ushort) ((byte) modifiers << 8 | scanCode);
        }
    }
}
