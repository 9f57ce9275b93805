/*
 * Builds the six built-in MagShift Mini presets that the profile view model hands to the preset
 * selection window; each pairs a display name and help text with settings that map lever pull and
 * lever push to gamepad buttons, media keys or keyboard keys. Four presets use the full Settings
 * constructor: an input id, an EFunction, a timing value, then two output groups of mode, device
 * type, code, input event and a number. The first and last presets use the single-output factory
 * methods instead. The gamepad presets join their two outputs with EFunction.And, and the media
 * and keyboard ones use EFunction.Or.
 */
using System.Collections.Generic;
using LibEvremex.Sim_MagShift_Mini;
using LibEvremex.Sim_MagShift_Shared;
using LibEvremex.Sim_MagShift_Shared.Enum;
using SmartControl.Controller_MagShift_Shared.Models;
using SmartControl.Hid.Keyboard;

namespace SmartControl.Controller_MagShift_Mini.Models
{
    /// <summary>
    /// Stateless holder for the default preset list. Each preset whose settings name
    /// EInputId.LeverPull and EInputId.LeverPush ends up with both AltersLeverPull and
    /// AltersLeverPush set.
    /// </summary>
    public static class MagShiftMiniPresets
    {
        /// <summary>
        /// Expression-bodied, so every read builds a new list of new preset objects; two reads
        /// never share instances, and a caller that edits the list or needs stable references must
        /// keep its own copy. In the two-output Settings calls, the preset texts and inline
        /// comments tie the third argument to the hold time (750, 650 or 500) after which the
        /// second output fires. The code argument is a gamepad button number, or a consumer or
        /// keyboard usage code cast to ushort. Windows Wizard builds one keyboard output per lever
        /// with KeyCodeOf, OR-ing the modifier masks for Ctrl+Shift+Escape.
        /// </summary>
        public static IEnumerable<MagShiftMiniPreset> DefaultPresets =>
            new List<MagShiftMiniPreset>
            {
                new MagShiftMiniPreset(
                    @"🚗 Default Settings",
                    @"This preset makes your MagShift Mini function like a regular shifter with 2 normal button outputs.",
                new List<Settings>
                    {
                        Settings.SingleGamepadOutput((byte) 0, 1),
                        Settings.SingleGamepadOutput((byte) 1, 2),
                    }),

                new MagShiftMiniPreset(
                    @"🚀 Doubling your Outputs",
                    @"This preset configures your MagShift Mini to have multiple outputs on each of the physical inputs. This means you can control an additional 2 buttons by holding the lever for a configurable amount of time.

We have added Button 3 and 4 for you, but feel free to play around.",
                    new List<Settings>
                    {
                        new Settings(
                            (byte) EInputId.LeverPull,

                            EFunction.And,
                            750,
                            EMode.Pulse,
                            EInputDeviceType.Gamepad,
                            1,
                            EInputEvent.RisingEdge,
                            50,

                            EMode.Pulse,
                            EInputDeviceType.Gamepad,
                            3,
                            EInputEvent.RisingEdge,
                            50),
                        new Settings(
                            (byte) EInputId.LeverPush,

                            EFunction.And,
                            750,
                            EMode.Pulse,
                            EInputDeviceType.Gamepad,
                            2,
                            EInputEvent.RisingEdge,
                            50,

                            EMode.Pulse,
                            EInputDeviceType.Gamepad,
                            4,
                            EInputEvent.RisingEdge,
                            50)
                    }),

                new MagShiftMiniPreset(
                    @"🚩 Back on Track",
                    @"We have all been there. You run off the track and come to a stop with the car still in a high gear. Shifting back all the way to first, neutral or reverse gear takes time when using a sequential shifter.

This MagShift Mini preset alters the behavior of the MagShift Mini when you pull or push the lever. Pulling the lever pulses Button 1 - so you can shift up without any delays (change this behavior to 'Hold' if you want to). Holding the lever back for 650 ms though, triggers a second output - Button 3 (hold) - which you could map to the reverse gear. 

The same goes for pushing the lever, except this one pulses Button 2 and starts holding Button 4 after 650 ms. You could map Button 4 to neutral, or first gear.",
                    new List<Settings>
                    {
                        new Settings(
                            (byte) EInputId.LeverPull,

                            EFunction.And,
                            650,
                            EMode.Pulse,
                            EInputDeviceType.Gamepad,
                            1,
                            EInputEvent.RisingEdge,
                            50,

                            EMode.Hold,
                            EInputDeviceType.Gamepad,
                            3,
                            EInputEvent.RisingEdge,
                            100),
                        new Settings(
                            (byte) EInputId.LeverPush,

                            EFunction.And,
                            650,
                            EMode.Pulse,
                            EInputDeviceType.Gamepad,
                            2,
                            EInputEvent.RisingEdge,
                            50,

                            EMode.Hold,
                            EInputDeviceType.Gamepad,
                            4,
                            EInputEvent.RisingEdge,
                            100)
                    }),
                new MagShiftMiniPreset(
                    @"🎧 DJ MagShift Mini",
                    @"There has never been a more aggressive way of controlling your media player.

Pull the lever quickly to Play/Pause, or keep pulling it to lower the volume. Push the lever quickly to scan the next track, or keep pushing it to raise the volume.",

                    new List<Settings>
                    {
                        new Settings(
                            (byte) EInputId.LeverPull,

                            EFunction.Or,
                            750,
                            // Play Pause when pulling quickly
                            EMode.Pulse,
                            EInputDeviceType.ConsumerMedia,
                            (ushort) ConsumerControlUsageCodes.PlayPause,
                            EInputEvent.RisingEdge,
                            40,

                            // Volume down when holding after 750ms
                            EMode.Hold,
                            EInputDeviceType.ConsumerMedia,
                            (ushort) ConsumerControlUsageCodes.VolumeDecrement,
                            EInputEvent.RisingEdge,
                            1000),
                        new Settings(
                            (byte) EInputId.LeverPush,

                            EFunction.Or,
                            750,
                            // Skip when pushing quickly
                            EMode.Pulse,
                            EInputDeviceType.ConsumerMedia,
                            (ushort) ConsumerControlUsageCodes.ScanNextTrack,
                            EInputEvent.RisingEdge,
                            40,

                            // Volume up when holding
                            EMode.Hold,
                            EInputDeviceType.ConsumerMedia,
                            (ushort) ConsumerControlUsageCodes.VolumeIncrement,
                            EInputEvent.RisingEdge,
                            1000)
                    }),
                new MagShiftMiniPreset(
                    @"👨🏻‍💼 Office Offender",
                    @"You can't keep on racing forever. Fear not - that's no reason not to use your MagShift Mini! We added this preset to give you an excuse to use your MagShift Mini when you're performing office tasks, like editing documents or spreadsheets.

Pull the lever to press Enter, or hold it to press Home.
Push the lever to press the spacebar, hold it to press End.",
                    new List<Settings>
                    {
                        new Settings(
                            (byte) EInputId.LeverPull,

                            EFunction.Or,
                            500,
                            // Press enter when pulling quickly
                            EMode.Pulse,
                            EInputDeviceType.Keyboard,
                            (ushort) KeyUsageCodes.Return,
                            EInputEvent.RisingEdge,
                            50,

                            // Press Home when holding
                            EMode.Hold,
                            EInputDeviceType.Keyboard,
                            (ushort) KeyUsageCodes.Home,
                            EInputEvent.RisingEdge,
                            100),
                        new Settings(
                            (byte) EInputId.LeverPush,

                            EFunction.Or,
                            500,
                            // Press spacebar when pushing quickly
                            EMode.Pulse,
                            EInputDeviceType.Keyboard,
                            (ushort) KeyUsageCodes.Spacebar,
                            EInputEvent.RisingEdge,
                            50,

                            // Press End when holding
                            EMode.Hold,
                            EInputDeviceType.Keyboard,
                            (ushort) KeyUsageCodes.End,
                            EInputEvent.RisingEdge,
                            100)
                    }),
                new MagShiftMiniPreset(
                    @"💻 Windows Wizard",
                    @"You can even manage your windows using your MagShift Mini. As you can see, this seemingly simple device hides some dark powers.

Pulling the lever closes your active window (Alt + F4, be careful!). Pushing it opens Windows Task Manager (Ctrl + Shift + Escape).",
                    new List<Settings>
                    {
                        Settings.SingleKeyboardOutput((byte) EInputId.LeverPull,
                            KeyboardOutput.KeyCodeOf((byte) KeyUsageCodes.F4, EModifierMasks.LeftAlt)),
                        Settings.SingleKeyboardOutput((byte) EInputId.LeverPush,
                            KeyboardOutput.KeyCodeOf((byte) KeyUsageCodes.Escape, EModifierMasks.LeftCtrl | EModifierMasks.LeftShift)),
                    })
            };
    }
}
