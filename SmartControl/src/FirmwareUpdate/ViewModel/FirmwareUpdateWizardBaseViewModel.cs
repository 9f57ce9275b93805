/*
 * Base view model for a step-by-step firmware update dialog. A Step value drives every visible
 * property: setting CurrentStep reruns UpdateWizardStateMachine, which pushes text, image,
 * spinner, log and button states to the view. The user moves forward with NextStep,
 * FirmwareUpdater events move the wizard to success or failure, and a background thread waits for
 * a bootloader before the upload step. Subclasses supply the texts and device image for the first
 * two steps. The wizard ends by calling FirmwareUpdateModeOff, either from Next on a final step or
 * when the dialog is closed.
 */
using LibEvremex.Serial;
using SmartControl.FirmwareUpdate.Model;
using SmartControl.ViewModels.Framework;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace SmartControl.FirmwareUpdate.ViewModel
{
    public abstract class FirmwareUpdateWizardBaseViewModel : ObservableObject
    {
        /// <summary>
        /// Texts and image paths the state machine puts on screen. OnDeviceAskedToReboot compares
        /// WizardText with TEXT_UPDATING_DONE, so that constant must stay the value
        /// OnFirmwareTransmissionCompleted sets.
        /// </summary>
        private const string TEXT_STARTING_FROM_BOOTLOADER = "Your device is ready to receive the firmware update.\r\nPress the \"Next Step\" button to start the firmware update.";
		private const string TEXT_SOFTWARE_STARTED_BOOTLOADER = "Please wait while your Evremex device is being prepared for the firmware update.";
		private const string TEXT_UPDATING_FIRMWARE = "Transmitting firmware...";
		private const string TEXT_UPDATING_DONE = "Done.";
		private const string TEXT_REBOOTING_DEVICE = "Rebooting device...";
		private const string TEXT_COMPLETED = "Firmware update completed.";
		private const string BUTTONTEXT_NEXT = "Next Step";
		private const string BUTTONTEXT_OK = "Ok";
		private const string IMAGE_GREEN_CHECK = "/Views/Images/Green check mark.jpg";
		private const string IMAGE_BLUE_RECYCLE = "/Views/Images/Blue update icon.jpg";
        /// <summary>
        /// Compared with _usbFirmwareUpdate.DeviceName in HandleNextStep; a device with one of
        /// these names goes from the first screen to SoftwareStartedBootloader.
        /// </summary>
        private const string SIM_MAGSHIFT = "MagShift";
        private const string SIM_PEDALS_RACECENTER = "RaceCenter";
        private const string SIM_MAGSHIFT_MINI = "MagShift Mini";

        private readonly FirmwareUpdater _firmwareUpdater;
        private readonly LibEvremex.UsbFirmwareUpdateBase _usbFirmwareUpdate;

        private Step _currentStep;
        private string _wizardText;
        private bool _isCancelButtonEnabled;
        private bool _isNextButtonEnabled;
        private bool _isDialogWindowCloseButtonEnabled;
        private string _buttonText;
        private bool _isImageVisible;
        private bool _isLoadingSpinnerVisible;
        private bool _isFirmwareUpdateLogVisible;
        private string _imageSource;

        /// <summary>
        /// Set by subclasses and read when the state machine enters ExplainWizardPurpose or
        /// ShowDeviceSpecificInstructions, so they must be assigned before those steps are shown.
        /// </summary>
        protected string InstructionsForStepOne;
        protected string InstructionsForStepTwo;
        protected string ImageDeviceSpecificFirmwareUpdateInstructions;
        /// <summary>
        /// Shown on FirmwareUpdateFailed; subclasses may replace it.
        /// </summary>
        protected string TextFailure = $"Firmware update failed. If SmartControl does not detect your device:\r\n" +
            "Disconnect your device, press the button as per the previous instructions, and reconnect the device while holding the button.\r\n" +
            "Release the button a second after plugging in the device, then restart SmartControl and retry the firmware update.";

        public FirmwareUpdateWizardBaseViewModel(FirmwareUpdater firmwareUpdater, LibEvremex.UsbFirmwareUpdateBase usbFirmwareUpdate)
        {
            _firmwareUpdater = firmwareUpdater;
            // These updater events drive the later steps: a finished transmission changes only the
            // text, a reboot request delays a text change, and completion or failure switches the
            // step.
            _firmwareUpdater.FirmwareTransmissionCompleted += OnFirmwareTransmissionCompleted;
            _firmwareUpdater.DeviceAskedToReboot += OnDeviceAskedToReboot;
            _firmwareUpdater.FirmwareUpdateCompleted += OnFirmwareUpdateCompleted;
            // Transmission failure and update abort both lead to FirmwareUpdateFailed.
            _firmwareUpdater.FirmwareTransmissionFailed += OnFirmwareUpdateAborted;
            _firmwareUpdater.FirmwareUpdateAborted += OnFirmwareUpdateAborted;

            _usbFirmwareUpdate = usbFirmwareUpdate;
            if (usbFirmwareUpdate.WasBootedToBootloaderBeforeFirmwareUpdateStarted)
            {
                // A device already in bootloader mode skips the instructions and waits for Next to
                // start the upload.
                CurrentStep = Step.StartedFromTheBootloaderNowWeHere; 
            }
            else
            {
                // _currentStep already holds the enum default ExplainWizardPurpose, so this
                // assignment hits the setter's early return and the state machine does not run
                // here. The visible properties keep their defaults until UpdateWizardStateMachine
                // is called or the step changes.
                CurrentStep = Step.ExplainWizardPurpose;
            }
        }

        /// <summary>
        /// Each read builds a new DelegateCommand over the handler.
        /// </summary>
        public ICommand CloseFirmwareDialogWindow => new DelegateCommand(HandleCloseFirmwareDialogWindow);
        public ICommand NextStep => new DelegateCommand(HandleNextStep);

        /// <summary>
        /// Joins entries with CRLF, so entries A, B and C give A\r\nB\r\nC. Aggregate without a
        /// seed throws on an empty log, so reading this needs at least one entry.
        /// </summary>
        public string FirmwareUpdateLog => _firmwareUpdater.UpdateLog.Aggregate((log, entry) => log + "\r\n" + entry);

        protected Step CurrentStep
        {
            get => _currentStep;
            set
            {
                // Assigning the current step again does nothing, so the state machine reruns only
                // on a real change. The bootloader wait thread also calls this setter.
                if (_currentStep == value) return;
                _currentStep = value;
                UpdateWizardStateMachine();
            }
        }

        private void OnFirmwareUpdateCompleted()
        {
            CurrentStep = Step.FirmwareUpdateSuccessful;
        }

        private void OnFirmwareUpdateAborted()
        {
            CurrentStep = Step.FirmwareUpdateFailed;
        }

        private void OnFirmwareTransmissionCompleted()
        {
            // Only the text changes here. The step stays UploadNewFirmware until a completion or
            // abort event arrives.
            WizardText = TEXT_UPDATING_DONE;
        }

        private void OnDeviceAskedToReboot()
        {
            // Waits 1.4 s on the thread pool, then shows the reboot text only if WizardText still
            // reads Done. If a completion event set the completed text during that time, that text
            // is kept.
            Task.Factory.StartNew(async () =>
            {
                await Task.Delay(TimeSpan.FromSeconds(1.4));
                if (WizardText == TEXT_UPDATING_DONE)
                {
                    WizardText = TEXT_REBOOTING_DEVICE;
                }
            });
        }

        /// <summary>
        /// This property and the bindable properties below raise PropertyChanged only when the
        /// value actually changes.
        /// </summary>
        public string ImageSource
        {
            get => _imageSource;
            set
            {
                if (_imageSource == value) return;
                _imageSource = value;
                RaisePropertyChangedEvent(nameof(ImageSource));
            }
        }

        public bool IsImageVisible
        {
            get => _isImageVisible;
            set
            {
                if (_isImageVisible == value) return;
                _isImageVisible = value;
                RaisePropertyChangedEvent(nameof(IsImageVisible));
            }
        }

        public bool IsLoadingSpinnerVisible
        {
            get => _isLoadingSpinnerVisible;
            set
            {
                if (_isLoadingSpinnerVisible == value) return;
                _isLoadingSpinnerVisible = value;
                RaisePropertyChangedEvent(nameof(IsLoadingSpinnerVisible));
            }
        }

        public bool IsFirmwareUpdateLogVisible
        {
            get => _isFirmwareUpdateLogVisible;
            set
            {
                if (_isFirmwareUpdateLogVisible == value) return;
                _isFirmwareUpdateLogVisible = value;
                RaisePropertyChangedEvent(nameof(IsFirmwareUpdateLogVisible));
            }
        }

        public string WizardText
        {
            get => _wizardText;
            set
            {
                if (_wizardText == value) return;
                _wizardText = value;
                RaisePropertyChangedEvent(nameof(WizardText));
            }
        }

        public bool IsCancelButtonEnabled
        {
            get => _isCancelButtonEnabled;
            set
            {
                if (_isCancelButtonEnabled == value) return;
                _isCancelButtonEnabled = value;
                RaisePropertyChangedEvent(nameof(IsCancelButtonEnabled));
            }
        }

        public bool IsNextButtonEnabled
        {
            get => _isNextButtonEnabled;
            set
            {
                if (_isNextButtonEnabled == value) return;
                _isNextButtonEnabled = value;
                RaisePropertyChangedEvent(nameof(IsNextButtonEnabled));
            }
        }

        public bool IsDialogWindowCloseButtonEnabled
        {
            get => _isDialogWindowCloseButtonEnabled;
            set
            {
                if (_isDialogWindowCloseButtonEnabled == value) return;
                _isDialogWindowCloseButtonEnabled = value;
                RaisePropertyChangedEvent(nameof(IsDialogWindowCloseButtonEnabled));
            }
        }

        /// <summary>
        /// Only this class sets the label, through the state machine.
        /// </summary>
        public string NextButtonText
        {
            get => _buttonText;

            private set
            {
                if (_buttonText == value) return;
                _buttonText = value;
                RaisePropertyChangedEvent(nameof(NextButtonText));
            }
        }

        /// <summary>
        /// Closing before a final step asks the updater to reboot a device left in its bootloader,
        /// then turns update mode off. For example, closing on ShowDeviceSpecificInstructions calls
        /// RebootDeviceBootedToBootloader and then FirmwareUpdateModeOff(false), while closing on
        /// FirmwareUpdateSuccessful skips the reboot and passes true. The close button is disabled
        /// during UploadNewFirmware.
        /// </summary>
        private void HandleCloseFirmwareDialogWindow()
        {
            if (CurrentStep != Step.FirmwareUpdateSuccessful && CurrentStep != Step.FirmwareUpdateFailed)
            {
                _firmwareUpdater.RebootDeviceBootedToBootloader();
            }
            _usbFirmwareUpdate.FirmwareUpdateModeOff(CurrentStep == Step.FirmwareUpdateSuccessful);
        }

        private void HandleNextStep()
        {
            // On either final step, Next acts as Ok and ends update mode, passing whether the
            // update succeeded.
            if(CurrentStep == Step.FirmwareUpdateSuccessful)
            {
                _usbFirmwareUpdate.FirmwareUpdateModeOff(true);
            }
            else if (CurrentStep == Step.FirmwareUpdateFailed)
            {
                _usbFirmwareUpdate.FirmwareUpdateModeOff(false);
            }
            else if(CurrentStep == Step.StartedFromTheBootloaderNowWeHere)
            {
                // From the bootloader-ready screen, Next starts the upload.
                CurrentStep = Step.UploadNewFirmware;
            }
            else if (CurrentStep == Step.ExplainWizardPurpose && 
                (_usbFirmwareUpdate.DeviceName == SIM_MAGSHIFT 
                || _usbFirmwareUpdate.DeviceName == SIM_MAGSHIFT_MINI 
                || _usbFirmwareUpdate.DeviceName == SIM_PEDALS_RACECENTER))
            {
                // Skips ShowDeviceSpecificInstructions for the named devices.
                CurrentStep = Step.SoftwareStartedBootloader;
            }
            else
            {
                // In every other case the wizard moves to the next enum value:
                // ExplainWizardPurpose (0) to ShowDeviceSpecificInstructions (1) to
                // UploadNewFirmware (2). This makes the order of the Step members part of the
                // flow.
                CurrentStep = CurrentStep + 1;
            }
        }

        /// <summary>
        /// Sets every bindable property for the current step, so the screen does not depend on the
        /// previous step. ImageSource is the exception: UploadNewFirmware and FirmwareUpdateFailed
        /// leave it unchanged and hide the image instead.
        /// </summary>
        protected void UpdateWizardStateMachine()
        {
            switch (CurrentStep)
            {
                case Step.ExplainWizardPurpose:
                    WizardText = InstructionsForStepOne;
                    ImageSource = IMAGE_BLUE_RECYCLE;
                    IsImageVisible = true;
                    IsLoadingSpinnerVisible = false;
                    IsFirmwareUpdateLogVisible = false;
                    IsCancelButtonEnabled = true;
                    IsNextButtonEnabled = true;
                    IsDialogWindowCloseButtonEnabled = true;
                    NextButtonText = BUTTONTEXT_NEXT;
                    break;
                case Step.ShowDeviceSpecificInstructions:
                    WizardText = InstructionsForStepTwo;
                    ImageSource = ImageDeviceSpecificFirmwareUpdateInstructions;
                    IsImageVisible = true;
                    IsLoadingSpinnerVisible = false;
                    IsFirmwareUpdateLogVisible = false;
                    IsCancelButtonEnabled = true;
                    IsNextButtonEnabled = true;
                    IsDialogWindowCloseButtonEnabled = true;
                    NextButtonText = BUTTONTEXT_NEXT;
                    break;
                case Step.UploadNewFirmware:
                    WizardText = TEXT_UPDATING_FIRMWARE;
                    IsImageVisible = false;
                    IsLoadingSpinnerVisible = true;
                    IsFirmwareUpdateLogVisible = false;
                    // Cancel, Next and the window close button are all disabled while the firmware
                    // is sent. The wizard leaves UploadNewFirmware only through updater events.
                    IsCancelButtonEnabled = false;
                    IsNextButtonEnabled = false;
                    IsDialogWindowCloseButtonEnabled = false;
                    NextButtonText = BUTTONTEXT_NEXT;
                    // The update runs on the thread pool so the UI is not blocked. Its outcome
                    // arrives through the events subscribed in the constructor.
                    Task.Factory.StartNew(_firmwareUpdater.UpdateFirmware);
                    break;
                case Step.FirmwareUpdateSuccessful:
                    // Tells the view to re-read FirmwareUpdateLog, which runs the join again.
                    RaisePropertyChangedEvent("FirmwareUpdateLog");
                    WizardText = TEXT_COMPLETED;
                    IsImageVisible = true;
                    ImageSource = IMAGE_GREEN_CHECK;
                    IsLoadingSpinnerVisible = false;
                    IsFirmwareUpdateLogVisible = false;
                    IsCancelButtonEnabled = false;
                    IsNextButtonEnabled = true;
                    IsDialogWindowCloseButtonEnabled = true;
                    NextButtonText = BUTTONTEXT_OK;
                    break;
                case Step.FirmwareUpdateFailed:
                    RaisePropertyChangedEvent("FirmwareUpdateLog");
                    WizardText = TextFailure;
                    IsImageVisible = false;
                    IsLoadingSpinnerVisible = false;
                    // Unlike the success step, failure shows the log in place of an image.
                    IsFirmwareUpdateLogVisible = true;
                    IsCancelButtonEnabled = false;
                    IsNextButtonEnabled = true;
                    IsDialogWindowCloseButtonEnabled = true;
                    NextButtonText = BUTTONTEXT_OK;
                    break;
                case Step.StartedFromTheBootloaderNowWeHere:
                    WizardText = TEXT_STARTING_FROM_BOOTLOADER;
                    ImageSource = IMAGE_BLUE_RECYCLE;
                    IsImageVisible = true;
                    IsLoadingSpinnerVisible = false;
                    IsFirmwareUpdateLogVisible = false;
                    IsCancelButtonEnabled = true;
                    IsNextButtonEnabled = true;
                    NextButtonText = BUTTONTEXT_NEXT;
                    IsDialogWindowCloseButtonEnabled = true;
                    break;
                case Step.SoftwareStartedBootloader:
                    WizardText = TEXT_SOFTWARE_STARTED_BOOTLOADER;
                    ImageSource = IMAGE_BLUE_RECYCLE;
                    IsImageVisible = false;
                    IsLoadingSpinnerVisible = true;
                    IsFirmwareUpdateLogVisible = false;
                    IsCancelButtonEnabled = true;
                    IsNextButtonEnabled = false;
                    IsDialogWindowCloseButtonEnabled = true;
                    NextButtonText = BUTTONTEXT_NEXT;
                    // Polls for a bootloader every 300 ms while the updater's timeout timer runs.
                    // Once a bootloader is found, it stops the timer and sets the step to
                    // StartedFromTheBootloaderNowWeHere from this thread. The loop ends only on
                    // detection.
                    var thread = new Thread(() =>
                    {
                        _firmwareUpdater.FirmwareUpdateTimeoutTimer.Start();
                        while (!DetectDevicesBootedToBootloader())
                        {
                            Thread.Sleep(300);
                        }
                        _firmwareUpdater.FirmwareUpdateTimeoutTimer.Stop();
                        CurrentStep = Step.StartedFromTheBootloaderNowWeHere;
                    });
                    // As a background thread, it does not keep the process alive when the
                    // application exits.
                    thread.IsBackground = true;
                    thread.Start();
                    break;
            }
        }

        /// <summary>
        /// True when the scan reports any of MagShiftBootloaderDetected,
        /// SimPedalsRacecenterBootloaderDetected or MagShiftMiniBootloaderDetected.
        /// </summary>
        private bool DetectDevicesBootedToBootloader()
        {
            var devices = BootloaderScanner.ScanForBootloaders();
            return devices.MagShiftBootloaderDetected || devices.SimPedalsRacecenterBootloaderDetected || devices.MagShiftMiniBootloaderDetected;
        }

        /// <summary>
        /// HandleNextStep adds 1 to leave the first two members, so ExplainWizardPurpose,
        /// ShowDeviceSpecificInstructions and UploadNewFirmware must stay consecutive and in this
        /// order. ExplainWizardPurpose, as value 0, is also the field's default.
        /// </summary>
        public enum Step
        {
            ExplainWizardPurpose,
            ShowDeviceSpecificInstructions,
            UploadNewFirmware,
            FirmwareUpdateSuccessful,
            FirmwareUpdateFailed,
            StartedFromTheBootloaderNowWeHere,
            SoftwareStartedBootloader
        }
    }
}
