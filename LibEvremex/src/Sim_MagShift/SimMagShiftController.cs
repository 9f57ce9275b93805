/*
 * Controls the five-input MagShift device over USB HID, using the command layer in
 * SimMagShiftControllerBase and mirroring the device settings in
 * SimProfileController.ActiveProfile.SimMagShift. In the outbound direction, RequestSettings asks
 * the device for its profile id and all input settings. SaveProfileToEeprom and SetLoadedProfile
 * send a profile id and five input settings to the device. In the inbound direction, raw input
 * reports update RawInputs, and input settings reports are decoded into the active profile through
 * SetInputSettings. Every profile access goes through SimProfileController, which the constructor
 * sets before anything else can use it.
 */
using System;
using System.IO;
using System.Linq;
using LibEvremex.Enum;
using LibEvremex.Framework;
using LibEvremex.Instrumentation;
using LibEvremex.Model;
using LibEvremex.Properties;
using LibEvremex.Sim_MagShift.Enum;
using LibEvremex.Sim_MagShift_Shared;
using LibEvremex.Sim_MagShift_Shared.Enum;
using NLog;
using USBInterface;
using XModemProtocol;

namespace LibEvremex.Sim_MagShift
{
    public class SimMagShiftController : SimMagShiftControllerBase
    {
        /// <summary>
        /// Passed to the base constructor as the firmware API number this controller supports; the
        /// Mini controller passes 0.
        /// </summary>
        private const int SupportedFirmwareApiNumber = 1;
        private ERawInputsStatus _rawInputsStatus;

        #region Constructor(s)

        /// <summary>
        /// The 4101 passed to the base is repeated in DeviceSpec, so the two values have to be
        /// changed together.
        /// </summary>
        public SimMagShiftController(SimProfileController simProfileController)
            : base("MagShift", 12471, 4101, SupportedFirmwareApiNumber, 16, 0, 1, 2, 3, 4)
        {
            SimProfileController = simProfileController;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Holds the last decoded input state. The setter raises RawInputsStateChanged only when
        /// the value differs, so a stream of identical reports raises no events.
        /// </summary>
        public ERawInputsStatus RawInputs
        {
            get { return _rawInputsStatus; }

            protected set
            {
                if (_rawInputsStatus == value) return;

                _rawInputsStatus = value;

                RawInputsStateChanged.Raise();
            }
        }

        public override DeviceSpec DeviceSpec => DeviceSpec.EvremexLegacy(DeviceName, 4101, ProductNumber, ProductType);

        /// <summary>
        /// Reads and writes through SimProfileController, so it always follows the profile that is
        /// active there. The setter compares with the overridden Equals, which checks only the five
        /// input settings. A profile that differs only in ProfileId is therefore not stored.
        /// </summary>
        public SimMagShiftProfile ActiveProfile
        {
            get => SimProfileController.ActiveProfile.SimMagShift;

            set
            {
                if (Equals(ActiveProfile, value)) return;

                SimProfileController.ActiveProfile.SimMagShift = value;
            }
        }

        #endregion

        #region Method(s)

        /// <summary>
        /// Requests the stored profile id first, then the settings of every input; the answers come
        /// back later as reports, not as return values.
        /// </summary>
        protected override void RequestSettings()
        {
            SendCommandRequestProfileId();

            SendCommandGetSettings(EGetInputSetting.AllInputs);
        }

        public override object GetMyProfile(SimProfile simProfile)
        {
            return simProfile.SimMagShift;
        }

        public override Guid GetMyProfileId(SimProfile simProfile)
        {
            return simProfile.SimMagShift.ProfileId;
        }

        public override void UpdateMyProfile(SimProfile simProfileTarget, SimProfile simProfileSource)
        {
            simProfileTarget.SimMagShift = simProfileSource.SimMagShift;
        }

        /// <summary>
        /// On the device, only the output state changes here; the defaults loaded into the active
        /// profile are not sent to the device or its EEPROM by this method.
        /// </summary>
        public override void ResetToDefaultSettings()
        {
            // The output-disabled command with no flag set turns both outputs back on, as the
            // defaults have them.
            SendCommandRequestOutputDisabled(EOutputState.PrimaryAndSecondaryOutputEnabled);

            // Update Active profile object
            ActiveProfile.LoadDefaultSettings();
        }

        /// <summary>
        /// Sends the profile id, then each input's settings in a fixed order, and sends the save
        /// command last so the EEPROM write comes after every value just sent.
        /// </summary>
        public override void SaveProfileToEeprom(SimProfile simProfile)
        {
            SendCommandSetProfileId(simProfile.SimMagShift.ProfileId);

            SendCommandSetInputSettings(simProfile.SimMagShift.InputLeverPull);
            SendCommandSetInputSettings(simProfile.SimMagShift.InputLeverPush);
            SendCommandSetInputSettings(simProfile.SimMagShift.InputLeftButton);
            SendCommandSetInputSettings(simProfile.SimMagShift.InputMiddleButton);
            SendCommandSetInputSettings(simProfile.SimMagShift.InputRightButton);

            SendCommandSaveSettingsToEeprom();
        }

        protected override void ProcessRawInputReport(ReportEventArgs report)
        {
            try
            {
                // XOR with 31 inverts the low five bits of byte 1 and keeps the higher bits: a
                // byte of 30 (binary 11110) becomes 1 (00001). ElementAt throws
                // ArgumentNullException when the data is null and ArgumentOutOfRangeException when
                // fewer than two bytes arrive; the handlers below log each case separately.
                RawInputs = (ERawInputsStatus)(31 ^ report.Data.ElementAt(1));
            }
            catch (ArgumentNullException ex)
            {
                Instrumentation.NoReportDataFoundWhileProcessingRawInputReport(ex);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                Instrumentation.RawInputReportDataOffsetElementNotFound(ex);
            }
            catch (Exception ex)
            {
                Instrumentation.ExceptionOccurredWhileProcessingRawInputReport(ex);
            }
        }

        protected override void ProcessInputSettingsReport(ReportEventArgs report)
        {
            try
            {
                // Starting at offset 2, the report holds the input id byte and the secondary
                // function byte. A 16-bit activation time follows, then two 7-byte blocks for the
                // primary and secondary configuration (mode, device type, 16-bit value, edge,
                // 16-bit pulse duration). That is 18 bytes, so the report must be at least 20
                // bytes long. BinaryReader reads the 16-bit fields little-endian.
                using (var stream = new MemoryStream(report.Data))
                {
                    using (var br = new BinaryReader(stream))
                    {
                        // Skip report id and get input settings command id
                        br.BaseStream.Position = 2;

                        // All arguments are read before SetInputSettings runs, so a short report
                        // throws EndOfStreamException and leaves the profile unchanged.
                        SimProfileController.ActiveProfile.SimMagShift.SetInputSettings(
                            (EInputId)br.ReadByte(),
                            (EFunction)br.ReadByte(),
                            br.ReadUInt16(),

                            (EMode)br.ReadByte(),
                            (EInputDeviceType)br.ReadByte(),
                            br.ReadUInt16(),
                            (EInputEvent)br.ReadByte(),
                            br.ReadUInt16(),

                            (EMode)br.ReadByte(),
                            (EInputDeviceType)br.ReadByte(),
                            br.ReadUInt16(),
                            (EInputEvent)br.ReadByte(),
                            br.ReadUInt16()
                        );
                    }
                }
            }
            catch (Exception ex)
            {
                Instrumentation.ExceptionOccurredWhileProcessingInputSettingsReport(ex);
            }
        }

        /// <summary>
        /// Sends the loaded profile's settings without the EEPROM save command. The id comes from
        /// LoadedProfile.Id, not from SimMagShift.ProfileId as in SaveProfileToEeprom.
        /// </summary>
        public void SetLoadedProfile()
        {
            SendCommandSetProfileId(SimProfileController.LoadedProfile.Id);

            SendCommandSetInputSettings(SimProfileController.LoadedProfile.SimMagShift.InputLeverPull);
            SendCommandSetInputSettings(SimProfileController.LoadedProfile.SimMagShift.InputLeverPush);
            SendCommandSetInputSettings(SimProfileController.LoadedProfile.SimMagShift.InputLeftButton);
            SendCommandSetInputSettings(SimProfileController.LoadedProfile.SimMagShift.InputMiddleButton);
            SendCommandSetInputSettings(SimProfileController.LoadedProfile.SimMagShift.InputRightButton);

        }

        /// <summary>
        /// Sends the settings-get command with the selector, cast to a byte, as its argument.
        /// </summary>
        public void SendCommandGetSettings(EGetInputSetting getInputSetting)
        {
            SendCommand(ESimMagShiftCommand.HID_CMD_SETTINGS_GET, (byte)getInputSetting);
        }

        #endregion

        /// <summary>
        /// Rebuilds the active profile id 16 bits at a time. Index n selects bytes 2n and 2n+1 of
        /// Guid.ToByteArray, and the high byte goes first. For index 1 and value 0x1234, bytes[2]
        /// becomes 0x12 and bytes[3] becomes 0x34. The first eight bytes of ToByteArray follow the
        /// Guid's field layout, not the order of its string form.
        /// </summary>
        protected override void SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex index, ushort value)
        {
            var bytes = SimProfileController.ActiveProfile.SimMagShift.ProfileId.ToByteArray();
            bytes[(int)index * 2] = (byte)(value >> 8);
            bytes[(int)index * 2 + 1] = (byte)(value & 255);

            SimProfileController.ActiveProfile.SimMagShift.ProfileId = new Guid(bytes);
        }
    }
}
