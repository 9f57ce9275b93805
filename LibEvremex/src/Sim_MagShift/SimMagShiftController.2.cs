using System;
using System.IO;
using System.Linq;
using USBInterface;
using LibEvremex.Framework;
using LibEvremex.Sim_MagShift_Shared;
using LibEvremex.Sim_MagShift.Enum;
using LibEvremex.Sim_MagShift_Shared.Enum;

namespace LibEvremex.Sim_MagShift
{
    /// <summary>
    /// A singleton class for the SimMagShift hardware.
    /// This class contains everything specific to Sim_MagShift.
    /// </summary>
    public class SimMagShiftController : SimMagShiftControllerBase
    {
        /// <summary>
        ///  Internal falition number of supported firmware version
        /// </summary>
        private const int SUPPORTED_FIRMWARE_API_NUMBER = 1;
        private const byte COMMAND_SIZE_OF_ONE = 1;
        /// <summary>
        /// Eight single-byte units, so 8.
        /// </summary>
        private const byte COMMAND_SIZE_OF_EIGHT = (COMMAND_SIZE_OF_ONE * 8);
        private ERawInputsStatus _rawInputsStatus;

        /// <summary>
        /// Constructor, assigns common controller variables.
        /// </summary>
        /// <param name="simProfileController">Global instance of the profile controller object.</param>
        /// <param name="usbVendorId">Vendor Id of the device.</param>
        /// <param name="usbProductId">Product Id of the device.</param>
        public SimMagShiftController(SimProfileController simProfileController, int usbVendorId, int usbProductId)
            : base("MagShift", usbVendorId, usbProductId, SUPPORTED_FIRMWARE_API_NUMBER, 16,
                  0, 1, 2, 
                  3, 4)
        {
            _simProfileController = simProfileController;
        }

        public ERawInputsStatus RawInputs
        {
            get { return _rawInputsStatus; }
            protected set
            {
                // The event is raised only when the decoded state actually differs, so repeated
                // identical reports stay silent.
                if (_rawInputsStatus != value)
                {
                    _rawInputsStatus = value;
                    RawInputsStateChanged.Raise(new object());
                }
            }
        }
        
        /// <summary>
        ///    Sends commands to the device to retrieve its settings.
        /// </summary>
        protected override void RequestSettings()
        {
            // The profile id is requested before the per-input settings.
            SendCommandRequestProfileId();
            SendCommandGetSettings(EGetInputSetting.AllInputs);
        }

        /// <summary>
        /// Gets profile from the given profile.
        /// </summary>
        /// <param name="simProfile">Profile to get.</param>
        /// <returns>New profile.</returns>
        public override object GetMyProfile(SimProfile simProfile) { return simProfile.SimMagShift; }
        /// <summary>
        /// Gets the profile id from the given profile.
        /// </summary>
        /// <param name="simProfile">Profile to read the id from.</param>
        /// <returns>The profile id.</returns>
        public override Guid GetMyProfileId(SimProfile simProfile) { return simProfile.SimMagShift.ProfileId; }

        /// <summary>
        /// Sets the SimMagShift in the profile to the provided profile.
        /// </summary>
        /// <param name="simProfileTarget">The profile to set the SimMagShift in.</param>
        /// <param name="simProfileSource">The profile to set SimMagShift from.</param>
        public override void UpdateMyProfile(SimProfile simProfileTarget, SimProfile simProfileSource)
        {
            // The reference is shared, not copied, so later edits through either profile affect
            // both.
            simProfileTarget.SimMagShift = simProfileSource.SimMagShift;
        }

        /// <summary>
        /// Sends commands to the device to reset it to its default values.
        /// </summary>
        public override void ResetToDefaultSettings()
        {
            // The device is only told to re-enable both outputs here. The defaults are applied to
            // the local profile, not sent to the device.
            SendCommandRequestOutputDisabled(EOutputState.PrimaryAndSecondaryOutputEnabled);

            ActiveProfile.LoadDefaultSettings();
        }

        /// <summary>
        /// Send commands to the simMagShift device to save the profile to the Eeprom.
        /// </summary>
        /// <param name="simProfile">The profile to save to the Eeprom.</param>
        public override void SaveProfileToEeprom(SimProfile simProfile)
        {
            // The id and all five inputs are written first, and the save command goes last, so the
            // persisted memory holds this complete set.
            SendCommandSetProfileId(simProfile.SimMagShift.ProfileId);
            SendCommandSetInputSettings(simProfile.SimMagShift.InputLeverPull);
            SendCommandSetInputSettings(simProfile.SimMagShift.InputLeverPush);
            SendCommandSetInputSettings(simProfile.SimMagShift.InputLeftButton);
            SendCommandSetInputSettings(simProfile.SimMagShift.InputMiddleButton);
            SendCommandSetInputSettings(simProfile.SimMagShift.InputRightButton);

            SendCommandSaveSettingsToEeprom();
        }

        /// <summary>
        /// Gets and sets the active SimMagShift profile from/in the SimProfileController object.
        /// </summary>
        public SimMagShiftProfile ActiveProfile
        {
            get { return _simProfileController.ActiveProfile.SimMagShift; }
            set
            {
                // Equals compares the five input settings, so assigning an equal profile leaves
                // the stored instance untouched.
                if (Equals(ActiveProfile, value))
                    return;
                _simProfileController.ActiveProfile.SimMagShift = value;
            }
        }

        /// <summary>
        /// Process a raw input report message
        /// </summary>
        /// <param name="report"></param>
        protected override void ProcessRawInputReport(ReportEventArgs report)
        {
            try
            {
                // Inverse the logic by XORing all bit-fields.
                RawInputs = (ERawInputsStatus)(0x1F ^ report.Data.ElementAt(1));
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

        /// <summary>
        /// Processes the report from the device that contains its input settings.
        /// Updates the active profile with the values from the device.
        /// </summary>
        /// <param name="report">Contains the device report of its input settings.</param>
        protected override void ProcessInputSettingsReport(ReportEventArgs report)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream(report.Data))
                {
                    using (BinaryReader reader = new BinaryReader(stream))
                    {
                        // The report starts with a length byte and a command byte, so the settings
                        // begin at offset 2. The reads that follow must keep this exact order and
                        // width: one input id byte, then the function byte, a 16-bit activation
                        // time, and two groups of mode, device type, 16-bit value, edge and 16-bit
                        // pulse duration.
                        reader.BaseStream.Position = 2; // skip length and command byte

                        // BinaryReader reads the 16-bit fields little-endian. A report shorter
                        // than the layout throws EndOfStreamException, which the general catch
                        // below only logs, so the profile keeps its previous values for that
                        // input.
                        _simProfileController.ActiveProfile.SimMagShift.SetInputSettings(
                            (EInputId)reader.ReadByte(),
                            (EFunction)reader.ReadByte(), reader.ReadUInt16(), (EMode)reader.ReadByte(),
                            (EInputDeviceType)reader.ReadByte(), reader.ReadUInt16(), (EInputEvent)reader.ReadByte(),
                            reader.ReadUInt16(), (EMode)reader.ReadByte(), (EInputDeviceType)reader.ReadByte(),
                            reader.ReadUInt16(), (EInputEvent)reader.ReadByte(), reader.ReadUInt16());
                    }
                }
            }
            catch (Exception e)
            {
                _instrumentation.ExceptionOccurredWhileProcessingInputSettingsReport(e);
            }
        }

        /// <summary>
        /// Send commands to the device to send its settings to the saved profile.
        /// </summary>
        public override void SetLoadedProfile()
        {
            // This uses the loaded profile's own Id, not SimMagShift.ProfileId as
            // SaveProfileToEeprom does. Nothing is saved to memory here.
            SendCommandSetProfileId(_simProfileController.LoadedProfile.Id);
            SendCommandSetInputSettings(_simProfileController.LoadedProfile.SimMagShift.InputLeverPull);
            SendCommandSetInputSettings(_simProfileController.LoadedProfile.SimMagShift.InputLeverPush);
            SendCommandSetInputSettings(_simProfileController.LoadedProfile.SimMagShift.InputLeftButton);
            SendCommandSetInputSettings(_simProfileController.LoadedProfile.SimMagShift.InputMiddleButton);
            SendCommandSetInputSettings(_simProfileController.LoadedProfile.SimMagShift.InputRightButton);
        }

        public void SendCommandGetSettings(EGetInputSetting GetInputSetting)
        {
            SendCommand(ESimMagShiftCommand.HID_CMD_SETTINGS_GET, (byte)GetInputSetting);
        }
        

        #region Private methods

        /// <summary>
        /// Write a value to the GUID at the given index.
        /// </summary>
        /// <param name="index">The index to write to.</param>
        /// <param name="value">The value to write.</param>
        protected override void SetActiveProfileGuidId(LibEvremex.Enum.EActiveProfileGuidIdMessageIndex index, UInt16 value)
        {
            var tempGuid = _simProfileController.ActiveProfile.SimMagShift.ProfileId.ToByteArray();
            // Each message index carries one 16-bit word of the GUID, most significant byte first.
            // For example, index 2 with value 0xABCD writes 0xAB to byte 4 and 0xCD to byte 5. The
            // index is applied to the array from Guid.ToByteArray, so the byte positions follow
            // that array's order, not the printed text form.
            tempGuid[(int)index * 2] = (byte)(value >> 8);
            tempGuid[(int)index * 2 + 1] = (byte)(value & 0xFF);
            // Guid is a value type, so the changed bytes have to be built into a new Guid and
            // assigned back.
            _simProfileController.ActiveProfile.SimMagShift.ProfileId = new Guid(tempGuid);
        }
        #endregion Private methods
    }
}
