/*
 * Controls the two-input MagShift Mini over USB HID, using the same base command layer and the
 * same report handling as the full controller. The device settings are mirrored in
 * SimProfileController.ActiveProfile.SimMagShiftMini. Outbound calls send the profile id and the
 * two lever settings. Inbound raw reports update RawInputs, and input settings reports are decoded
 * into the active Mini profile. The differences from the full controller are the firmware API
 * number, the 4102 value, a two-bit raw input mask, a numeric settings-get command and a settings
 * handler that logs nothing.
 */
using System;
using System.IO;
using LibEvremex.Enum;
using LibEvremex.Framework;
using LibEvremex.Instrumentation;
using LibEvremex.Model;
using LibEvremex.Sim_MagShift_Mini.Enum;
using LibEvremex.Sim_MagShift_Shared;
using LibEvremex.Sim_MagShift_Shared.Enum;
using USBInterface;

namespace LibEvremex.Sim_MagShift_Mini
{
    public class SimMagShiftMiniController : SimMagShiftControllerBase
    {
        /// <summary>
        /// Passed to the base constructor as the firmware API number this controller supports; the
        /// full controller passes 1.
        /// </summary>
        private const int SupportedFirmwareApiNumber = 0;
        private ERawInputsStatus _rawInputsStatus;

        #region Constructor(s)

        /// <summary>
        /// The 4102 passed to the base is repeated in DeviceSpec, so the two values have to be
        /// changed together.
        /// </summary>
        public SimMagShiftMiniController(SimProfileController simProfileController)
            : base("MagShift Mini", 12471, 4102, SupportedFirmwareApiNumber, 16, 0, 1, 2, 3, 4)
        {
            SimProfileController = simProfileController;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The setter raises RawInputsStateChanged only when the decoded value differs from the
        /// stored one.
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

        public override DeviceSpec DeviceSpec => DeviceSpec.EvremexLegacy(DeviceName, 4102, ProductNumber, ProductType);

        /// <summary>
        /// The setter uses the Mini profile's Equals, which compares only the two lever settings,
        /// so a profile that differs only in ProfileId is not stored.
        /// </summary>
        public SimMagShiftMiniProfile ActiveProfile
        {
            get => SimProfileController.ActiveProfile.SimMagShiftMini;

            set
            {
                if (Equals(ActiveProfile, value)) return;

                SimProfileController.ActiveProfile.SimMagShiftMini = value;
            }
        }

        #endregion

        #region Method(s)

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
            // The output-disabled command with no flag set turns both outputs back on, as the
            // defaults have them.
            SendCommandRequestOutputDisabled(EOutputState.PrimaryAndSecondaryOutputEnabled);

            // Update Active profile object
            ActiveProfile.LoadDefaultSettings();
        }

        /// <summary>
        /// Sends the profile id, then both lever settings, and sends the save command last so the
        /// EEPROM write comes after the values just sent.
        /// </summary>
        public override void SaveProfileToEeprom(SimProfile simProfile)
        {
            SendCommandSetProfileId(simProfile.SimMagShiftMini.ProfileId);

            SendCommandSetInputSettings(simProfile.SimMagShiftMini.InputLeverPull);
            SendCommandSetInputSettings(simProfile.SimMagShiftMini.InputLeverPush);

            SendCommandSaveSettingsToEeprom();
        }


        protected override void ProcessRawInputReport(ReportEventArgs report)
        {
            try
            {
                // XOR with 3 inverts the two lowest bits of byte 1: a byte of 2 (binary 10)
                // becomes 1 (01). Indexing the array directly throws IndexOutOfRangeException when
                // the data is too short, and the general handler below catches it.
                RawInputs = (ERawInputsStatus)(3 ^ report.Data[1]);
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
                // The report layout is the same as for the full controller: 18 bytes from offset
                // 2, with 16-bit fields read little-endian.
                using (var stream = new MemoryStream(report.Data))
                {
                    using (var br = new BinaryReader(stream))
                    {
                        // Skip report id and get input settings command id
                        br.BaseStream.Position = 2;

                        // The arguments are read before the call, so a short report changes
                        // nothing; the empty catch below then discards the exception without
                        // logging it.
                        SimProfileController.ActiveProfile.SimMagShiftMini.SetInputSettings(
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
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sends the loaded profile's id and lever settings without the EEPROM save command.
        /// </summary>
        public void SetLoadedProfile()
        {
            SendCommandSetProfileId(SimProfileController.LoadedProfile.Id);

            SendCommandSetInputSettings(SimProfileController.LoadedProfile.SimMagShiftMini.InputLeverPull);
            SendCommandSetInputSettings(SimProfileController.LoadedProfile.SimMagShiftMini.InputLeverPush);
        }

        /// <summary>
        /// Sends command number 34 through UsbDeviceControllerBase, with the selector, cast to a
        /// byte, as its argument.
        /// </summary>
        public void SendCommandGetSettings(EGetInputSetting getInputSetting)
        {
            ((UsbDeviceControllerBase)this).SendCommand(34, (byte)getInputSetting);
        }

        #endregion

        /// <summary>
        /// Same rebuild as the full controller: index n sets bytes 2n and 2n+1 of the id's byte
        /// array, high byte first, then stores a new Guid in the Mini profile.
        /// </summary>
        protected override void SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex index, ushort value)
        {
            var bytes = SimProfileController.ActiveProfile.SimMagShiftMini.ProfileId.ToByteArray();
            bytes[(int)index * 2] = (byte)(value >> 8);
            bytes[(int)index * 2 + 1] = (byte)(value & 255);

            SimProfileController.ActiveProfile.SimMagShiftMini.ProfileId = new Guid(bytes);
        }
    }
}
