/*
 * Represents a media-control key output. It uses a fixed set of byte key codes, stored in Value,
 * and looks up a readable name for display.
 */
using System;
using System.Collections.Generic;

namespace SmartControl.Controller_MagShift_Shared.Models
{
    /// <summary>
    /// Media control keys.
    /// </summary>
    public class MediaOutput : Output
    {
        public override OutputType Type => OutputType.Media;

        public enum MediaKeys : byte
        {
            ScanNextTrack = 0xB5,
            ScanPreviousTrack = 0xB6,
            Stop = 0xB7,
            PlayPause = 0xCD,
            Mute = 0xE2,
            VolumeUp = 0xE9,
            VolumeDown = 0xEA,
            InvokeCaptureInterface = 0xD0,
            StartOrStopGameRecording = 0xD1,
            StartOrStopMicrophoneCapture = 0xD5
        }

        /// <summary>
        /// Holds a display name for each of the ten MediaKeys members. ToString falls back to
        /// "Unknown" for any Value that is not listed here.
        /// </summary>
        public static Dictionary<MediaKeys, string> Descriptions = new Dictionary<MediaKeys, string>(10)
        {
            { MediaKeys.ScanNextTrack, "Next Track" },
            { MediaKeys.ScanPreviousTrack, "Previous Track" },
            { MediaKeys.Stop, "Stop" },
            { MediaKeys.PlayPause, "Play/Pause" },
            { MediaKeys.Mute, "Mute" },
            { MediaKeys.VolumeUp, "Volume Up" },
            { MediaKeys.VolumeDown, "Volume Down" },
            { MediaKeys.InvokeCaptureInterface, "Invoke Capture Interface" },
            { MediaKeys.StartOrStopGameRecording, "Start or Stop Game Recording" },
            { MediaKeys.StartOrStopMicrophoneCapture, "Start or Stop Microphone Capture" }
        };

        public MediaOutput(MediaKeys key)
        {
            // The enum's underlying type is byte, so the high byte of Value stays zero.
            Value = (byte) key;
        }

        public override string ToString()
        {
            return Descriptions.TryGetValue((MediaKeys) Value, out var key) ? key : "Unknown";
        }
    }
}
