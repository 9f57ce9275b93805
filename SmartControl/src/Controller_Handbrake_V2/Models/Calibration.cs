using System.Threading;
using LibEvremex.Framework;
using LibEvremex.Sim_Handbrake_V2;
using LibEvremex.Sim_Handbrake_V2.Enum;
using SmartControl.Controller_Handbrake_V2.Models.Enums;

namespace SmartControl.Controller_Handbrake_V2.Models
{
    /// <summary>
    /// Runs the guided handbrake calibration as a state machine, as the pedal calibrations do.
    /// Each state change goes through CalibrationProcess, and the sampling threads it starts run
    /// only until the state changes.
    /// </summary>
    public class Calibration
    {
        #region Fields

        private SimHandbrakeV2Controller _usbDeviceController;
        private int _handBrakeMinimumValue;
        private int _handBrakeMaximumValue;
        private EHandBrakeV2CalibrationState _calibrationState = EHandBrakeV2CalibrationState.Initialization;

        #endregion

        #region Events

        /// <summary>
        /// Can be raised on the background sampling threads; the payload carries nothing, listeners
        /// read CalibrationState.
        /// </summary>
        public EventWrapper<object> HandBrakeCalibrationStatusChanged;

        #endregion

        #region Constructor

        public Calibration(SimHandbrakeV2Controller usbDeviceController)
        {
            _usbDeviceController = usbDeviceController;

            HandBrakeCalibrationStatusChanged = new EventWrapper<object>();
        }
        #endregion

        #region Properties

        public Brake Brake
        {
            get
            {
                return _usbDeviceController.Brake;
            }
        }

        public int HandBrakeMaximumValue
        {
            get
            {
                return _handBrakeMaximumValue;
            }
        }

        public EHandBrakeV2CalibrationState CalibrationState
        {
            get
            {
                return _calibrationState;
            }

            private set
            {
                _calibrationState = value;
                HandBrakeCalibrationStatusChanged.Raise(new object());
            }
        }
        #endregion

        #region Methods

        public void StartCalibration()
        {
            CalibrationState = EHandBrakeV2CalibrationState.Initialization;
            CalibrationProcess();
        }

        public void StartAdcCalibration()
        {
            _usbDeviceController.SendCommand((int)ESimHandbrakeV2Command.HID_CMD_CALIB_ADC, 0xBEEF);
        }

        /// <summary>
        /// Before Done or Aborted, this routes through Aborted, whose handler calls back in here.
        /// The second call only turns calibration mode off.
        /// </summary>
        public void StopCalibration()
        {
            if (CalibrationState != EHandBrakeV2CalibrationState.Done && CalibrationState != EHandBrakeV2CalibrationState.Aborted)
            {
                CalibrationState = EHandBrakeV2CalibrationState.Aborted;
                CalibrationProcess();
                return;
            }

            _usbDeviceController.CalibrationModeOff();
        }

        public void NextCalibrationStep()
        {
            if (CalibrationState < EHandBrakeV2CalibrationState.Done)
            {
                CalibrationState++;
            }

            CalibrationProcess();
        }

        /// <summary>
        /// Initialization advances on its own, so going back never lands on it.
        /// </summary>
        public void PreviousCalibrationStep()
        {
            switch (CalibrationState)
            {
                case EHandBrakeV2CalibrationState.DetermineMaxValueHandBrake:
                    CalibrationState = EHandBrakeV2CalibrationState.HandBrakeInRestPosition;
                    break;
                case EHandBrakeV2CalibrationState.SendCalibrationValuesToControler:
                    CalibrationState = EHandBrakeV2CalibrationState.DetermineMaxValueHandBrake;
                    break;
            }

            CalibrationProcess();
        }
        #endregion

        #region Private methods

        private void CalibrationProcess()
        {
            switch (CalibrationState)
            {
                case EHandBrakeV2CalibrationState.Initialization:
                    _usbDeviceController.CalibrationModeOn();
                    // Seeded so the first rest reading becomes the running minimum.
                    _handBrakeMaximumValue = 0;
                    _handBrakeMinimumValue = 4095;

                    NextCalibrationStep();
                    break;

                case EHandBrakeV2CalibrationState.HandBrakeInRestPosition:
                    _handBrakeMaximumValue = 0;
                    new Thread(() =>
                    {
                        do
                        {
                            DetermineHandBrakeMinimumValue(Brake.RawAdcOutputValue);
                            Thread.Sleep(100);
                        } while (CalibrationState == EHandBrakeV2CalibrationState.HandBrakeInRestPosition);
                    })
                    { IsBackground = true }.Start();
                    break;

                case EHandBrakeV2CalibrationState.DetermineMaxValueHandBrake:
                    _handBrakeMaximumValue = 0;
                    new Thread(() =>
                    {
                        do
                        {
                            DetermineHandBrakeMaximumValue(Brake.RawAdcOutputValue);
                            Thread.Sleep(100);
                        } while (CalibrationState == EHandBrakeV2CalibrationState.DetermineMaxValueHandBrake);
                    })
                    { IsBackground = true }.Start();
                    break;

                // Does nothing. The next step reaches Done, which sends and saves the values.
                case EHandBrakeV2CalibrationState.SendCalibrationValuesToControler:
                    break;

                case EHandBrakeV2CalibrationState.Done:
                    Brake.SendUsbMessageMaxCalibrationValue(HandBrakeMaximumValue);
                    Brake.SendUsbMessageMinCalibrationValue(_handBrakeMinimumValue);
                    Brake.SendUsbMessageDeadzoneMinOffset(0);
                    Brake.SendUsbMessageSaveSettingsToEeprom();
                    // The state is Done here, so StopCalibration only turns calibration mode off.
                    StopCalibration();
                    break;

                case EHandBrakeV2CalibrationState.Aborted:
                    // Reloads the settings stored on the device.
                    Brake.SendUsbMessageLoadSettingsFromEeprom();
                    StopCalibration();
                    break;
            }
        }

        /// <summary>
        /// Keeps the recorded peak between the minimum force and the 22 kg limit, as the pedal
        /// brakes do: a reading at or above the limit sets the limit, one below the minimum lifts
        /// the peak to the minimum.
        /// </summary>
        private void DetermineHandBrakeMaximumValue(int adcValue)
        {
            int twelveBitMaximumForce = Converter.KiloGramToTwelveBit(Brake.MAXIMUM_FORCE_RUBBER_IN_KILOGRAM, (int)Brake.RAW_VALUE_IS_KILOGRAM);
            int twelveBitMinimumForce = Converter.KiloGramToTwelveBit(Brake.MINIMUM_FORCE_IN_KILOGRAM, (int)Brake.RAW_VALUE_IS_KILOGRAM);

            if (adcValue >= twelveBitMaximumForce)
            {
                _handBrakeMaximumValue = twelveBitMaximumForce;
            }
            else if (adcValue > twelveBitMinimumForce)
            {
                if (adcValue > _handBrakeMaximumValue)
                {
                    _handBrakeMaximumValue = adcValue;
                }
            }
            else if (twelveBitMinimumForce > _handBrakeMaximumValue)
            {
                _handBrakeMaximumValue = twelveBitMinimumForce;
            }
        }

        private void DetermineHandBrakeMinimumValue(int adcValue)
        {
            if (adcValue < _handBrakeMinimumValue)
            {
                _handBrakeMinimumValue = adcValue;
            }
        }
        #endregion
    }
}
