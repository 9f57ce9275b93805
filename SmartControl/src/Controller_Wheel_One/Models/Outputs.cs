/*
 * Models the actions a controller input can be bound to: joystick buttons, hat switch directions,
 * keyboard keys, consumer media keys, and mouse buttons and movement. Each subclass packs its
 * fields into a 16-bit Value, often with one field in the high byte and one in the low byte.
 * FromTypeAndValue rebuilds an output from a device type and that packed value. Equals treats two
 * outputs as equal when their Type and ValueForComparison match.
 */
using System;
using System.ComponentModel;
using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One.Enum;
using SmartControl.Hid;
using SmartControl.Hid.Keyboard;

namespace SmartControl.Controller_Wheel_One.Models
{
    public abstract class Output
    {
        public abstract EInputDeviceType Type { get; }

        public ushort Value { get; set; }

        /// <summary>
        /// Defaults to the full packed value. Subclasses override it to leave out parts that should
        /// not affect equality.
        /// </summary>
        public virtual ushort ValueForComparison => Value;

        /// <summary>
        /// The output shown when the stored type and value cannot be read back: joystick button 1.
        /// </summary>
        public static Output DefaultButton => new ButtonOutput(0);

        /// <summary>
        /// Returns false for null and for any object that is not an Output. A ButtonOutput and a
        /// KeyboardOutput with the same number are unequal because their Types differ.
        /// </summary>
        public override bool Equals(object maybeOtherOutput)
        {
            var otherOutput = maybeOtherOutput as Output;
            return otherOutput != null && otherOutput.Type.Equals(Type) && otherOutput.ValueForComparison.Equals(ValueForComparison);
        }

        /// <summary>
        /// Reverses the packing each subclass constructor performs. For a hat switch, value 0x0203
        /// gives hat id 2 and direction 3; only the low four bits are read back as the direction.
        /// For mouse movement, 0x01F1 gives axis 1 and speed -15, because the low byte is
        /// reinterpreted as signed. Any other type throws ArgumentOutOfRangeException.
        /// </summary>
        public static Output FromTypeAndValue(EInputDeviceType type, ushort value)
        {
            switch (type)
            {
                // Only the low byte is kept, so any high byte in the value is dropped.
                case EInputDeviceType.JoystickButton:      return new ButtonOutput((byte) value);
                case EInputDeviceType.JoystickHatswitch:         return new HatSwitchOutput((EHatSwitchId) (byte) (value >> 8), (EHatswitchDirection) (byte) (value & 0xf));
                case EInputDeviceType.Keyboard:          return new KeyboardOutput(value);
                // The key code sits in the low byte, matching how the constructor stores it.
                case EInputDeviceType.Consumer:   return new ConsumerMediaOutput((ConsumerMediaOutput.EConsumerKey) (byte) value);
                case EInputDeviceType.MouseButton:       return new MouseButtonOutput((EMouseButton) (byte) value);
                case EInputDeviceType.MouseMove:         return new MouseMoveOutput((EMouseAxis) (byte) (value >> 8), (MouseMoveOutput.ESpeed) (sbyte) (value & 0xff));
                default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }

    public class ButtonOutput : Output
    {
        public override EInputDeviceType Type => EInputDeviceType.JoystickButton;

        /// <summary>
        /// The button is stored zero-based. ToString adds one, so button 0 is shown as "Button 1".
        /// </summary>
        public ButtonOutput(byte button) => Value = button;

        public override string ToString() => $"Button {Value+1}";
    }

    public class HatSwitchOutput : Output
    {
        private readonly EHatSwitchId _hatSwitch;
        private readonly EHatswitchDirection _direction;

        public override EInputDeviceType Type => EInputDeviceType.JoystickHatswitch;

        public HatSwitchOutput(EHatSwitchId hatSwitch, EHatswitchDirection direction)
        {
            _hatSwitch = hatSwitch;
            _direction = direction;
            // The hat id goes in the high byte and the direction in the low byte: hat 1 with
            // direction value 2 packs to 0x0102.
            Value = (ushort) ((int)_hatSwitch << 8 | (int)_direction);
        }
        public override string ToString() => $"Hatswitch {(byte)_hatSwitch+1} ({_direction})";
    }
    
    public class MouseButtonOutput : Output
    {
        private EMouseButton _button;
        
        public override EInputDeviceType Type => EInputDeviceType.MouseButton;
        
        public MouseButtonOutput(EMouseButton mouseButton)
        {
            _button = mouseButton;
            Value = (ushort) _button;
        }

        /// <summary>
        /// The label comes from the enum member's description via GetDescription.
        /// </summary>
        public override string ToString() => $"{_button.GetDescription()} mouse button";
    }
    
     public class MouseMoveOutput : Output
    {
        /// <summary>
        /// The speeds are signed so that one value carries both direction and magnitude. They are
        /// stored in a single byte of Value.
        /// </summary>
        public enum ESpeed : sbyte
        {
            [Description("negative, fast")] NegativeFast = -25,
            [Description("negative, medium")] NegativeMedium = -15,
            [Description("negative, slow")] NegativeSlow = -5,
            [Description("positive, slow")] PositiveSlow = 5,
            [Description("positive, medium")] PositiveMedium = 15,
            [Description("positive, fast")] PositiveFast = 25,
        }

        private readonly EMouseAxis _axis;
        private readonly string _name;

        public override EInputDeviceType Type => EInputDeviceType.MouseMove;

        public MouseMoveOutput(EMouseAxis axis, ESpeed speed)
        {
            _axis = axis;
            _name = speed.GetDescription();
            // Casting the speed to byte keeps its two's-complement bits. NegativeFast (-25)
            // becomes 0xE7, so axis 1 packs to 0x01E7, and FromTypeAndValue turns that byte back
            // into -25 with an sbyte cast.
            Value = (ushort) ((int)_axis << 8 | (byte) speed);
        }
        
        public override string ToString() => $"Mouse {_axis} ({_name})";

    }
    
    public class KeyboardOutput : Output
    {
        public override EInputDeviceType Type => EInputDeviceType.Keyboard;

        /// <summary>
        /// Splits a packed value, with modifier masks in the high byte and the key code in the low
        /// byte, and passes both to the main constructor.
        /// </summary>
        public KeyboardOutput(ushort outputWithModifierMasks) : this((EModifierMasks) (byte) (outputWithModifierMasks >> 8), (byte) outputWithModifierMasks)
        {
        }

        public KeyboardOutput(byte output) : this(EModifierMasks.None, output)
        {
        }

        /// <summary>
        /// Repacks the modifiers into the high byte and the key code into the low byte.
        /// </summary>
        public KeyboardOutput(EModifierMasks modifiers, byte output) => Value = (ushort) ((byte) modifiers << 8 | output);

        public EModifierMasks Modifiers => (EModifierMasks) (byte) (Value >> 8);

        public byte KeyCode => (byte) Value;

        public override string ToString() => Scancodes.GetName(KeyCode);
        /// <summary>
        /// Equality ignores the modifiers, so a key with and without modifiers compares equal.
        /// </summary>
        public override ushort ValueForComparison => KeyCode;

        /// <summary>
        /// KeyA is the code assigned to 'a'; the other letters follow it in order.
        /// </summary>
        private const byte KeyA = 4;

        /// <summary>
        /// Maps a letter to a key code by its offset from 'a': 'c' gives 4 + 2 = 6, and any
        /// modifiers go in the high byte. Only 'a' through 'z' land on consecutive codes from KeyA;
        /// other characters are still offset and cut down to a byte.
        /// </summary>
        public static ushort KeyCodeOf(char character, EModifierMasks modifiers = EModifierMasks.None) => KeyCodeOf((byte)(KeyA + character - 'a'), modifiers);

        private static ushort KeyCodeOf(byte scanCode, EModifierMasks modifiers = EModifierMasks.None) => (ushort) ((byte) modifiers << 8 | scanCode);

    }

    public class ConsumerMediaOutput : Output
    {
        /// <summary>
        /// The numbers are the key codes stored directly in Value. Members without an explicit
        /// number take the previous member's value plus one.
        /// </summary>
        public enum EConsumerKey : byte
        {
            [Description("Fast Forward")] FastForward = 131, // 0x83
            [Description("Rewind")] Rewind = 132, // 0x84
            [Description("Next Track")] ScanNextTrack = 133, // 0x85
            [Description("Previous Track")] ScanPreviousTrack = 134, // 0x86
            [Description("Stop")] Stop = 135, // 0x87
            [Description("Play/Pause")] PlayPause = 157, // 0x9d
            [Description("Mute")] Mute = 178, // 0xb2
            [Description("Volume Up")] VolumeUp = 185, // 0xb9
            [Description("Volume Down")] VolumeDown = 186, // 0xba
            [Description("Invoke Capture Interface")] InvokeCaptureInterface = 160, // 0xa0
            /// <summary>
            /// Has no explicit value, so it is 161, one past InvokeCaptureInterface.
            /// </summary>
            [Description("Start/Stop Game Recording")] StartOrStopGameRecording, // 0xa1
            [Description("Start/Stop Microphone Capture")] StartOrStopMicrophoneCapture = 165, // 0xa5
            /// <summary>
            /// Implicitly 166, one past StartOrStopMicrophoneCapture.
            /// </summary>
            [Description("Start/Stop Camera Capture")] StartOrStopCameraCapture, // 0xa6
            [Description("Invoke/Dismiss Emoji Picker")] InvokeDismissEmojiPicker = 169, // 0xa9
       }
        private const byte Offset = 48;
        private readonly EConsumerKey _key;

        public override EInputDeviceType Type => EInputDeviceType.Consumer;

        public ConsumerMediaOutput(EConsumerKey key)
        {
            _key = key;
            // The key's numeric code is the whole Value, so the high byte stays zero.
            Value = (byte)key;
        }

        public override string ToString() => _key.GetDescription();
        

    }

}
