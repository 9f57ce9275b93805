/*
 * Holds the built-in MagShift presets as seven named configurations. Each preset pairs a display
 * label and a description with a list of per-input Settings entries. Inputs 0 and 1 are the lever
 * pull and push, and 2 to 4 are the left, middle and right buttons, as the Back on Track and DJ
 * descriptions line up with their entries. Entries with one output use the Settings.Single*
 * factories. Entries that also react to holding use the full Settings constructor, which takes a
 * hold threshold in milliseconds and a short and a held output.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using LibEvremex.Sim_MagShift_Shared;
using LibEvremex.Sim_MagShift_Shared.Enum;
using SmartControl.Controller_MagShift_Shared.Models;
using SmartControl.Hid;
using SmartControl.Hid.Keyboard;

namespace SmartControl.Controller_MagShift.Models
{
    /// <summary>
    /// Static holder with no state, so the presets can only be read through DefaultPresets.
    /// </summary>
    public static class MagShiftPresets
    {
        /// <summary>
        /// Each full Settings call reads as: input index as a byte, an EFunction, the hold
        /// threshold in ms, then two groups of five (mode, device type, code, input event, a timing
        /// value), where the second group is the held output. Back on Track covers only inputs 0
        /// and 1, so the buttons have no entry there, while every other preset has one entry for
        /// each of the five inputs. Keyboard codes come from KeyboardOutput.KeyCodeOf, with either
        /// a character or a raw key byte plus a modifier mask, or are given as raw values.
        /// </summary>
        public static IEnumerable<MagShiftPreset> DefaultPresets
        {
            // The getter builds new presets and lists on every read, so a caller may edit what it
            // gets without affecting other callers, but two reads never return the same instances.
            // In the typing trainer the short/hold pairs are H (h with LeftShift)/e, u/s, i/n, k/v
            // and l/d, so "Evremex" is typed as input 0 short, 0 hold, 1 short, 1 hold, 2
            // short, 2 hold, 3 short, 3 hold, 0 hold again for the second e, then 4 short and 4
            // hold. Office Offender uses 500 for the lever and 1000 for the buttons, so a button
            // must be held twice as long before its Ctrl shortcut fires instead of Delete, Escape
            // or Backspace.
            get => new List<MagShiftPreset>
            {
                new MagShiftPreset(
                    display: "🚗 Default Settings",
                    description:
                    "This preset makes your MagShift function like a regular shifter with 5 normal button outputs.",
                    settings: new List<Settings>
                    {
                        Settings.SingleGamepadOutput(0, 1), Settings.SingleGamepadOutput(1, 2),
                        Settings.SingleGamepadOutput(2, 3), Settings.SingleGamepadOutput(3, 4),
                        Settings.SingleGamepadOutput(4, 5),
                    }
                ),
                new MagShiftPreset(
                    display: "🚀 Doubling your Outputs",
                    description:
                    "This preset configures your MagShift to have multiple outputs on each of the physical inputs. This means you can control an additional 5 buttons by holding the lever or buttons for a configurable amount of time.\n\nWe have added Button 6 through 10 for you, but feel free to play around.",
                    settings: new List<Settings>
                    {

                        new Settings(
                            (byte)0, EFunction.And, 750, EMode.Hold,
                            EInputDeviceType.Gamepad, 1, EInputEvent.FallingEdge, 50,
                            EMode.Hold, EInputDeviceType.Gamepad, 6, EInputEvent.FallingEdge, 50
                        ),
                        new Settings(
                            (byte)1, EFunction.And, 750, EMode.Hold,
                            EInputDeviceType.Gamepad, 2, EInputEvent.FallingEdge, 50,
                            EMode.Hold, EInputDeviceType.Gamepad, 7, EInputEvent.FallingEdge, 50
                        ),
                        new Settings(
                            (byte)2, EFunction.Or, 750, EMode.Hold,
                            EInputDeviceType.Gamepad, 3, EInputEvent.RisingEdge, 50,
                            EMode.Hold, EInputDeviceType.Gamepad, 8, EInputEvent.FallingEdge, 50
                        ),
                        new Settings(
                            (byte)3, EFunction.Or, 750, EMode.Hold,
                            EInputDeviceType.Gamepad, 4, EInputEvent.RisingEdge, 50,
                            EMode.Hold, EInputDeviceType.Gamepad, 9, EInputEvent.FallingEdge, 50
                        ),
                        new Settings(
                            (byte)4, EFunction.Or, 750, EMode.Hold,
                            EInputDeviceType.Gamepad, 5, EInputEvent.RisingEdge, 50,
                            EMode.Hold, EInputDeviceType.Gamepad, 10, EInputEvent.FallingEdge, 50
                        ),
                    }
                ),
                new MagShiftPreset(
                    display: "🚩 Back on Track",
                    description:
                    "We have all been there. You run off the track and come to a stop with the car still in a high gear. Shifting back all the way to first, neutral or reverse gear takes time when using a sequential shifter.\n\nThis MagShift preset alters the behavior of the MagShift when you pull or push the lever. Pulling the lever pulses Button 1 - so you can shift up without any delays (change this behavior to 'Hold' if you want to). Holding the lever back for 650 ms though, triggers a second output - Button 6 (hold) - which you could map to the reverse gear. \n\nThe same goes for pushing the lever, except this one pulses Button 2 and starts holding Button 7 after 650 ms. You could map Button 7 to neutral, or first gear.",
                    settings: new List<Settings>
                    {
                        new Settings(
                            (byte)0, EFunction.And, 650, EMode.Hold,
                            EInputDeviceType.Gamepad, 1, EInputEvent.FallingEdge, 50,
                            EMode.Pulse, EInputDeviceType.Gamepad, 6, EInputEvent.FallingEdge, 100
                        ),
                        new Settings(
                            (byte)1, EFunction.And, 650, EMode.Hold,
                            EInputDeviceType.Gamepad, 2, EInputEvent.FallingEdge, 50,
                            EMode.Pulse, EInputDeviceType.Gamepad, 7, EInputEvent.FallingEdge, 100
                        ),
                    }
                ),
                new MagShiftPreset(
                    display: "⌨️ Evremex Typing Trainer",
                    description:
                    "This preset serves as a demonstration of how you can use your MagShift to output key presses. It allows you to type the word \"Evremex\" using just your MagShift. It might require some practice!\n\nAnd yes - you can also do weird things, like binding 'CTRL + o' to open a file with a push of the lever. Combine this with 'CTRL + s' save your file when you pull the lever, and annoy your colleagues. For an example of this, see the \"👨🏻‍💼 Office Offender\" preset.",
                    settings: new List<Settings>
                    {
                        new Settings(
                            (byte)0, EFunction.Or, 400, EMode.Hold,
                            EInputDeviceType.Keyboard,
                            KeyboardOutput.KeyCodeOf('h', EModifierMasks.LeftShift),
                            EInputEvent.RisingEdge, 40,
                            EMode.Hold, EInputDeviceType.Keyboard, KeyboardOutput.KeyCodeOf('e', EModifierMasks.None),
                            EInputEvent.FallingEdge, 40
                        ),
                        new Settings(
                            (byte)1, EFunction.Or, 400, EMode.Hold,
                            EInputDeviceType.Keyboard,
                            KeyboardOutput.KeyCodeOf('u', EModifierMasks.None),
                            EInputEvent.RisingEdge, 40,
                            EMode.Hold, EInputDeviceType.Keyboard, KeyboardOutput.KeyCodeOf('s', EModifierMasks.None),
                            EInputEvent.FallingEdge, 40
                        ),
                        new Settings(
                            (byte)2, EFunction.Or, 400, EMode.Hold,
                            EInputDeviceType.Keyboard,
                            KeyboardOutput.KeyCodeOf('i', EModifierMasks.None),
                            EInputEvent.RisingEdge, 40,
                            EMode.Hold, EInputDeviceType.Keyboard, KeyboardOutput.KeyCodeOf('n', EModifierMasks.None),
                            EInputEvent.FallingEdge, 40
                        ),
                        new Settings(
                            (byte)3, EFunction.Or, 400, EMode.Hold,
                            EInputDeviceType.Keyboard,
                            KeyboardOutput.KeyCodeOf('k', EModifierMasks.None),
                            EInputEvent.RisingEdge, 40,
                            EMode.Hold, EInputDeviceType.Keyboard, KeyboardOutput.KeyCodeOf('v', EModifierMasks.None),
                            EInputEvent.FallingEdge, 40
                        ),
                        new Settings(
                            (byte)4, EFunction.Or, 400, EMode.Hold,
                            EInputDeviceType.Keyboard,
                            KeyboardOutput.KeyCodeOf('l', EModifierMasks.None),
                            EInputEvent.RisingEdge, 40,
                            EMode.Hold, EInputDeviceType.Keyboard, KeyboardOutput.KeyCodeOf('d', EModifierMasks.None),
                            EInputEvent.FallingEdge, 40
                        ),
                    }
                ),
                new MagShiftPreset(
                    display: "🎧 DJ MagShift",
                    description:
                    "There has never been a more aggressive way of controlling your media player.\n\nPush the lever to raise the volume. Pull the lever to lower it. The left, middle and right button are mapped to Previous Track, Play/Pause and Next Track respectively. Hold the middle button (Play/Pause) to mute or unmute.",
                    settings: new List<Settings>
                    {
                        Settings.SingleConsumerMediaOutput(0, 0xea),
                        Settings.SingleConsumerMediaOutput(1, 0xe9),
                        Settings.SingleConsumerMediaOutput(2, 0xb6),
                        new Settings(
                            (byte)3, EFunction.Or, 1000, EMode.Hold,
                            EInputDeviceType.ConsumerMedia, 0xcd, EInputEvent.RisingEdge, 40,
                            EMode.Hold, EInputDeviceType.ConsumerMedia, 0xe2, EInputEvent.FallingEdge, 40
                        ),
                        Settings.SingleConsumerMediaOutput(4, 0xb5),
                    }
                ),
                new MagShiftPreset(
                    display: "👨🏻‍💼 Office Offender",
                    description:
                    "You can't keep on racing forever. Fear not - that's no reason not to use your MagShift! We added this preset to give you an excuse to use your MagShift when you're performing office tasks, like editing documents or spreadsheets.\n\nPull the lever to press Enter, or hold it to press Home.\nPush the lever to press the spacebar, hold it to press End.\nPress the left button to press Delete, or hold it to press Ctrl + s (save file).\nPress the middle button to press Escape, or hold it to press Ctrl + p (print file).\nPress the right button to press Backspace, or hold it to press Ctrl + o (open file).",
                    settings: new List<Settings>
                    {
                        new Settings(
                            (byte)0, EFunction.Or, 500, EMode.Hold,
                            EInputDeviceType.Keyboard, 0x28 /* Enter */, EInputEvent.RisingEdge, 50,
                            EMode.Pulse, EInputDeviceType.Keyboard, 0x4a /* Home */, EInputEvent.FallingEdge, 100
                        ),
                        new Settings(
                            (byte)1, EFunction.Or, 500, EMode.Hold,
                            EInputDeviceType.Keyboard, 0x2c /* Space */, EInputEvent.RisingEdge, 50,
                            EMode.Pulse, EInputDeviceType.Keyboard, 0x4d /* End */, EInputEvent.FallingEdge, 100
                        ),
                        new Settings(
                            (byte)2, EFunction.Or, 1000, EMode.Hold,
                            EInputDeviceType.Keyboard, 0x4c /* Delete */, EInputEvent.RisingEdge, 50,
                            EMode.Pulse, EInputDeviceType.Keyboard,
                            KeyboardOutput.KeyCodeOf('s', EModifierMasks.LeftCtrl), EInputEvent.FallingEdge, 100
                        ),
                        new Settings(
                            (byte)3, EFunction.Or, 1000, EMode.Hold,
                            EInputDeviceType.Keyboard, 0x29 /* Escape */, EInputEvent.RisingEdge, 50,
                            EMode.Pulse, EInputDeviceType.Keyboard,
                            KeyboardOutput.KeyCodeOf('p', EModifierMasks.LeftCtrl), EInputEvent.FallingEdge, 100
                        ),
                        new Settings(
                            (byte)4, EFunction.Or, 1000, EMode.Hold,
                            EInputDeviceType.Keyboard, 0x2a /* Backspace */, EInputEvent.RisingEdge, 50,
                            EMode.Pulse, EInputDeviceType.Keyboard,
                            KeyboardOutput.KeyCodeOf('o', EModifierMasks.LeftCtrl), EInputEvent.FallingEdge, 100
                        ),
                    }
                ),
                new MagShiftPreset(
                    display: "💻 Windows Wizard",
                    description:
                    "You can even manage your windows using your MagShift. As you can see, this seemingly simple device hides some dark powers.\n\nPulling the lever closes your active window (Alt + F4, be careful!). Pushing it opens Windows Task Manager (Ctrl + Shift + Escape).\n\nThe left button snaps a window to the left side of the screen (Windows + Left). The middle button snaps a window to full screen (Windows + Up). The right button snaps a window to the right side of the screen (Windows + Right).",
                    settings: new List<Settings>
                    {
                        Settings.SingleKeyboardOutput(0, KeyboardOutput.KeyCodeOf(0x3d, EModifierMasks.LeftAlt)),
                        Settings.SingleKeyboardOutput(1, KeyboardOutput.KeyCodeOf(0x29, EModifierMasks.LeftCtrl | EModifierMasks.LeftShift)),
                        Settings.SingleKeyboardOutput(2, KeyboardOutput.KeyCodeOf(0x50, EModifierMasks.LeftGui)),
                        Settings.SingleKeyboardOutput(3, KeyboardOutput.KeyCodeOf(0x52, EModifierMasks.LeftGui)),
                        Settings.SingleKeyboardOutput(4, KeyboardOutput.KeyCodeOf(0x4f, EModifierMasks.LeftGui)),
                    }
                )
            };
        }
    }
}
