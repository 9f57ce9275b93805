/*
 * Drives a MagShift Mini over USB and maps its two lever inputs between device reports and the
 * Mini section of the profile held by the shared SimProfileController. A settings request asks for
 * the profile id and then for all input settings. Input-settings reports are parsed field by field
 * into SetInputSettings, and raw-input reports update RawInputs, which raises
 * RawInputsStateChanged on a change. Saving and loading both send the profile id followed by the
 * pull and push lever settings, with an EEPROM save command only when saving. The profile GUID is
 * rebuilt two bytes at a time.
 */
namespace LibEvremex.Sim_MagShift_Mini
{
    using System;
    using System.IO;
    using Framework;
    using Enum;
    using LibEvremex.Enum;
    using Sim_MagShift_Shared;
    using Sim_MagShift_Shared.Enum;
    using USBInterface;

    public class SimMagShiftMiniController : SimMagShiftControllerBase
    {
        /// <summary>
        /// Firmware API number this controller accepts, handed to the base constructor.
        /// </summary>
        private const int SUPPORTED_FIRMWARE_API_NUMBER = 0;

        /// <summary>
        /// Last decoded lever state; the RawInputs setter compares against it so that repeated
        /// identical reports raise nothing.
        /// </summary>
        private ERawInputsStatus _rawInputsStatus;

        public SimMagShiftMiniController(SimProfileController simProfileController, int usbVendorId,
            int usbProductId) : base(
            "MagShift Mini",
            usbVendorId,
            usbProductId,
            SUPPORTED_FIRMWARE_API_NUMBER,
            16,
            0,
            1,
            2,
            3,
            4)
        {
            // Every profile read and write in this class goes through this shared controller
            // rather than through a local copy.
            _simProfileController = simProfileController;
        }

        public ERawInputsStatus RawInputs
        {
            get => _rawInputsStatus;
            protected set
            {
                // Returning early keeps RawInputsStateChanged quiet when a report repeats the
                // current state.
                if (_rawInputsStatus == value)
                    return;

                _rawInputsStatus = value;
                RawInputsStateChanged.Raise(new object());
            }
        }

        protected override void RequestSettings()
        {
            SendCommandRequestProfileId();
            SendCommandGetSettings(EGetInputSetting.AllInputs);
        }

        public override object GetMyProfile(SimProfile simProfile)
        {
            return simProfile.SimMagShiftMini;
        }

        public override Guid GetMyProfileId(SimProfile simProfile)
        {
            return simProfile.SimMagShiftMini.ProfileId;
        }

        public override void UpdateMyProfile(SimProfile simProfileTarget, SimProfile simProfileSource)
        {
            simProfileTarget.SimMagShiftMini = simProfileSource.SimMagShiftMini;
        }

        public override void ResetToDefaultSettings()
        {
            // Sends the output-state command with both outputs enabled, then resets both lever
            // settings, which raises the lever and profile change events.
            SendCommandRequestOutputDisabled(EOutputState.PrimaryAndSecondaryOutputEnabled);
            ActiveProfile.LoadDefaultSettings();
        }

        public override void SaveProfileToEeprom(SimProfile simProfile)
        {
            // The order is profile id, then pull and push lever settings, then the EEPROM save
            // command, so the settings just sent precede the save.
            SendCommandSetProfileId(simProfile.SimMagShiftMini.ProfileId);
            SendCommandSetInputSettings(simProfile.SimMagShiftMini.InputLeverPull);
            SendCommandSetInputSettings(simProfile.SimMagShiftMini.InputLeverPush);
            SendCommandSaveSettingsToEeprom();
        }

        public SimMagShiftMiniProfile ActiveProfile
        {
            get => _simProfileController.ActiveProfile.SimMagShiftMini;
            set
            {
                // Assignment is skipped when the new profile is value-equal as judged by
                // SimMagShiftMiniProfile.Equals.
                if (Equals(ActiveProfile, value)) return;

                _simProfileController.ActiveProfile.SimMagShiftMini = value;
            }
        }




        protected override void ProcessRawInputReport(ReportEventArgs report)
        {
            try
            {
                // XOR with 0x03 flips the two lowest bits of the second report byte and keeps the
                // rest: 0x01 becomes 0x02, and 0x03 becomes 0x00. On an exception the error goes
                // to instrumentation by kind, and RawInputs keeps its value.
                RawInputs = (ERawInputsStatus)(0x03 ^ report.Data[1]);
            }
            catch (ArgumentNullException e)
            {
                _instrumentation.NoReportDataFoundWhileProcessingRawInputReport(e);
            }
            catch (ArgumentOutOfRangeException e)
            {
                _instrumentation.RawInputReportDataOffsetElementNotFound(e);
            }
            catch (Exception e)
            {
                _instrumentation.ExceptionOccurredWhileProcessingRawInputReport(e);
            }
        }

        protected override void ProcessInputSettingsReport(ReportEventArgs report)
        {
            try
            {
                // BinaryReader reads each ReadUInt16 little-endian, so every two-byte field in the
                // layout below is read low byte first.
                using (var stream = new MemoryStream(report.Data))
                {
                    using (var readStream = new BinaryReader(stream))
                    {
                        // USB data buffer
                        // ---------------
                        // 0        CommandId[Always 0x21]
                        // 1        Everything is correct(Part of CommandId) [0x00 or 0x01]
                        // 2        InputId
                        // 3        SecondaryFunctionType
                        // 4 - 5    SecondaryFunctionActivationTime

                        // 6        PrimaryInputConfiguration.Mode
                        // 7        PrimaryInputConfiguration.InputDeviceType
                        // 8 - 9    PrimaryInputConfiguration.InputDeviceValue
                        // 10       PrimaryInputConfiguration.ActivationEdge
                        // 11 - 12  PrimaryInputConfiguration.PulseDuration

                        // 13       SecondaryInputConfiguration.Mode
                        // 14       SecondaryInputConfiguration.InputDeviceType
                        // 15 - 16  SecondaryInputConfiguration.InputDeviceValue
                        // 17       SecondaryInputConfiguration.ActivationEdge
                        // 18 - 19  SecondaryInputConfiguration.PulseDuration

                        // CommandId is a part of report data so, 
                        // skip the first two bytes of data.
                        readStream.BaseStream.Position = 2;

                        // C# evaluates arguments left to right, so the reads consume the buffer in
                        // the layout's order. A short report throws before SetInputSettings runs;
                        // the exception is swallowed below and the profile is left untouched.
                        _simProfileController.ActiveProfile.SimMagShiftMini.SetInputSettings(
                            (EInputId)readStream.ReadByte(),
                            (EFunction)readStream.ReadByte(),
                            readStream.ReadUInt16(),

                            (EMode)readStream.ReadByte(),
                            (EInputDeviceType)readStream.ReadByte(),
                            readStream.ReadUInt16(),
                            (EInputEvent)readStream.ReadByte(),
                            readStream.ReadUInt16(),

                            (EMode)readStream.ReadByte(),
                            (EInputDeviceType)readStream.ReadByte(),
                            readStream.ReadUInt16(),
                            (EInputEvent)readStream.ReadByte(),
                            readStream.ReadUInt16());
                    }
                }
            }
            catch (Exception)
            {
                // MagShift HID profile settings mismatch!!
            }
        }

        public override void SetLoadedProfile()
        {
            // Pushes the loaded profile to the device without an EEPROM save. It sends
            // LoadedProfile.Id rather than SimMagShiftMini.ProfileId as SaveProfileToEeprom does,
            // then both lever settings.
            SendCommandSetProfileId(_simProfileController.LoadedProfile.Id);
            SendCommandSetInputSettings(_simProfileController.LoadedProfile.SimMagShiftMini.InputLeverPull);
            SendCommandSetInputSettings(_simProfileController.LoadedProfile.SimMagShiftMini.InputLeverPush);
        }

        public void SendCommandGetSettings(EGetInputSetting GetInputSetting)
        {
            // The selection enum is narrowed to one byte as the command's argument.
            SendCommand(34, (byte)GetInputSetting);
        }

        protected override void SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex index, ushort value)
        {
            // The bytes are in Guid.ToByteArray order. Chunk index k replaces bytes 2k and 2k+1,
            // high byte first: index 1 with 0x1234 sets b[2]=0x12 and b[3]=0x34. The index must be
            // 0 to 7, and each call starts from the current id, so successive chunks accumulate.
            var b = _simProfileController.ActiveProfile.SimMagShiftMini.ProfileId.ToByteArray();

            b[(int)index * 2] = (byte)(value >> 8);
            b[(int)index * 2 + 1] = (byte)(value & 0xFF);

            _simProfileController.ActiveProfile.SimMagShiftMini.ProfileId = new Guid(b);
        }
    }
}
