/*
 * Builds the main window's state: it loads settings, points the database at the configured path,
 * and shows an error dialog and shuts down if the database cannot be initialised. It then creates
 * the shared device controller and profile controller and starts device scanning. Each of the
 * eight device status events is moved onto the UI thread. On a device's first event, its handler
 * creates that device's view model and marks it detected; on every event, it refreshes the tab
 * header and the profile tab visibility. The profile, about and recovery tab flags are kept
 * consistent here, with recovery visibility also following window blur requests and the recovery
 * view model's device list. Closing stops scanning unless the profile view model interrupts
 * shutdown.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using LibEvremex;
using LibEvremex.Sim_DisplayDash;
using LibEvremex.Database;
using LibEvremex.Database.Enum;
using LibEvremex.Enum;
using LibEvremex.Framework;
using LibEvremex.Interface;
using LibEvremex.Sim_Wheel_One;
using SmartControl.Controller_DisplayDash.ViewModels;
using SmartControl.Controller_Handbrake_V2.ViewModels;
using SmartControl.Controller_MagShift.ViewModels;
using SmartControl.Controller_MagShift_Mini.ViewModels;
using SmartControl.Controller_Racecenter.ViewModels;
using SmartControl.Controller_Sprint_Pedal.ViewModels;
using SmartControl.Controller_Ultimate.ViewModels;
using SmartControl.Controller_Wheel_One.ViewModels;
using SmartControl.FirmwareRecovery.ViewModel;
using SmartControl.Models;
using SmartControl.Profile.Models;
using SmartControl.Profile.ViewModels;
using SmartControl.ViewModels.Framework;
using LibEvremexGui.ViewModel;
using ProfileViewModel = SmartControl.Profile.ViewModels.ProfileViewModel;

namespace SmartControl.ViewModels
{
    /// <summary>
    /// Holds one view model per supported device type, each left null until that device first
    /// reports a status, and raises change notifications so the window can rebind when one appears.
    /// </summary>
    public class MainViewModel : ObservableObject
    {
        /// <summary>
        /// Static, so it is shared by every instance; it guards the null check and assignment in
        /// each status handler so a device view model is created at most once.
        /// </summary>
        private static readonly object DuplicateViewModelPreventionLock = new object();
        private readonly Settings _settings;
        private readonly SimController _simController;
        private readonly SmartControlProfileController _smartControlProfileController;
        /// <summary>
        /// Backing field of ViewModelFirmwareRecovery, also read directly by the recovery tab
        /// visibility getter and the constructor's event subscription.
        /// </summary>
        private FirmwareRecoveryTabViewModel _firmwareRecoveryTabViewModel;
        private bool _isAboutTabItemSelected;
        /// <summary>
        /// Set from BlurSmartControlWindowRequest; while true the recovery tab is hidden unless it
        /// is the selected tab.
        /// </summary>
        private bool _isBlurred;
        /// <summary>
        /// Backing fields for the Is...Detected properties; within this class each is only ever set
        /// to true, when its device view model is created.
        /// </summary>
        private bool _isControllerDisplayDashDetected;
        private bool _isControllerHandbrakeV2Detected;
        private bool _isControllerMagShiftDetected;
        private bool _isControllerMagShiftMiniDetected;
        private bool _isControllerRacecenterDetected;
        private bool _isControllerSprintPedalDetected;
        private bool _isControllerUltimateDetected;
        private bool _isControllerWheelOneDetected;
        private bool _isDeviceRecoveryTabItemSelected;
        private bool _isProfileManagementTabItemSelected;
        private AboutViewModel _viewModelAbout;
        /// <summary>
        /// Device view models stay null until their device's first status event, so bindings must
        /// tolerate null until then.
        /// </summary>
        private ControllerDisplayDashViewModel _viewModelControllerDisplayDash;
        private ControllerHandBrakeV2ViewModel _viewModelControllerHandBrakeV2;
        private ControllerMagShiftViewModel _viewModelControllerMagShift;
        private ControllerMagShiftMiniViewModel _viewModelControllerMagShiftMini;
        private ControllerRacecenterViewModel _viewModelControllerRacecenter;
        private ControllerSprintPedalViewModel _viewModelControllerSprint;
        private ControllerUltimateViewModel _viewModelControllerUltimate;
        private ControllerWheelOneViewModel _viewModelControllerWheelOne;
        private ProfileViewModel _viewModelProfile;

        public MainViewModel(SmartControlWindowViewModel smartControlWindowViewModel)
        {
            // Settings are loaded before anything reads _settings.SmartControl: the database path
            // below, AboutViewModel and the detected setters all depend on it.
            _settings = new Settings(null);
            _settings.LoadFromDiskOrCreateFileIfNotExists();

            // This must be assigned before DatabaseAccess.Initialization runs, because
            // initialisation uses the configured path. Initialization creates no folder for a path
            // it is given, so the database folder is created here when missing.
            DatabaseAccess.DatabasePath = _settings.SmartControl.DatabasePath;
            Directory.CreateDirectory(Path.GetDirectoryName(DatabaseAccess.DatabasePath));
            // Initialization reports its status as a return value and its exception text through
            // the out parameter. At this point _simController has not been created yet.
            HandleDatabaseInitialization(
                DatabaseAccess.Initialization(out string initializationExceptionMessage), 
                initializationExceptionMessage);

            // The same SimController instance is handed to the profile controller and every view
            // model, so they all see the same devices.
            _simController = new SimController();
            _smartControlProfileController = new SmartControlProfileController(_simController);

            ViewModelProfile = new ProfileViewModel(_simController, _smartControlProfileController);
            ViewModelAbout = new AboutViewModel(_settings);
            ViewModelFirmwareRecovery = new FirmwareRecoveryTabViewModel(_simController);

            // The About tab starts selected; the profile tab stays off until a device becomes
            // available.
            IsProfileManagementTabItemSelected = false;
            IsAboutTabItemSelected = true;

            // Must come after ViewModelFirmwareRecovery is assigned, because that setter fills
            // _firmwareRecoveryTabViewModel; the handler refreshes recovery tab visibility when
            // HasDevices changes.
            _firmwareRecoveryTabViewModel.PropertyChanged += HandleFirmwareRecoveryViewModelPropertyChanged;
            ApplicationEvents.Instance.BlurSmartControlWindowRequest.Subscribe(HandleSmartControlWindowBlurRequested);
            
            // Each handler is wrapped so it runs on the UI dispatcher, and all are subscribed
            // before StartScanning so status changes raised by scanning reach them.
            _simController.SimPedalsSprint.DeviceStatusChanged.Subscribe(CreateSynchronizedDeviceStatusChangedHandler(HandleSprintDeviceStatusChanged));
            _simController.SimHandbrakeV2.DeviceStatusChanged.Subscribe(CreateSynchronizedDeviceStatusChangedHandler(HandleHandbrakeV2DeviceStatusChanged));
            _simController.SimPedalsUltimate.DeviceStatusChanged.Subscribe(CreateSynchronizedDeviceStatusChangedHandler(HandleUltimatePlusDeviceStatusChanged));
            _simController.SimMagShift.DeviceStatusChanged.Subscribe(CreateSynchronizedDeviceStatusChangedHandler(HandleOnMagShiftDeviceStatusChanged));
            _simController.SimPedalsRacecenter.DeviceStatusChanged.Subscribe(CreateSynchronizedDeviceStatusChangedHandler(HandleRaceCenterEditionDeviceStatusChanged));
            _simController.SimMagShiftMini.DeviceStatusChanged.Subscribe(CreateSynchronizedDeviceStatusChangedHandler(HandleMagShiftMiniDeviceStatusChanged));
            _simController.SimWheelOneDongle.DeviceStatusChanged.Subscribe(CreateSynchronizedDeviceStatusChangedHandler(HandleOneDongleDeviceStatusChanged));
            _simController.SimDisplayDash.DeviceStatusChanged.Subscribe(CreateSynchronizedDeviceStatusChangedHandler(HandleDisplayDashDeviceStatusChanged));

            // Scanning starts last, once every handler is in place.
            _simController.StartScanning();
        }

        #region tab headers

        /// <summary>
        /// Headers are recomputed on each read; the status handlers raise change notifications for
        /// them after every status change so the warning prefix can appear or disappear.
        /// </summary>
        public string SimPedalsSprintTabHeaderString => GenerateTabHeaderString(_simController.SimPedalsSprint);

        public string SimHandbrakeV2TabHeaderString => GenerateTabHeaderString(_simController.SimHandbrakeV2);

        public string SimPedalsUltimateTabHeaderString => GenerateTabHeaderString(_simController.SimPedalsUltimate);

        public string MagShiftTabHeaderString => GenerateTabHeaderString(_simController.SimMagShift);

        public string SimPedalsRacecenterTabHeaderString => GenerateTabHeaderString(_simController.SimPedalsRacecenter);

        public string MagShiftMiniTabHeaderString => GenerateTabHeaderString(_simController.SimMagShiftMini);

        public string SimWheelOneTabHeaderString => GenerateTabHeaderString(_simController.SimWheelOneDongle);

        public string SimDisplayDashTabHeaderString => GenerateTabHeaderString(_simController.SimDisplayDash);

        #endregion

        public bool IsProfileManagementTabItemVisible
        {
            get
            {
                // The display dash is not part of this check, so a connected display dash alone
                // leaves the profile tab hidden.
                bool atLeastOneDeviceIsPresent = _simController.SimPedalsSprint.IsNormallyAvailable ||
                                                 _simController.SimPedalsUltimate.IsNormallyAvailable ||
                                                 _simController.SimPedalsRacecenter.IsNormallyAvailable ||
                                                 _simController.SimHandbrakeV2.IsNormallyAvailable ||
                                                 _simController.SimMagShift.IsNormallyAvailable ||
                                                 _simController.SimMagShiftMini.IsNormallyAvailable ||
                                                 _simController.SimWheelOneDongle.IsNormallyAvailable;

                // The getter has a side effect: if the profile tab is selected while none of the
                // checked devices is available, selection moves to About so the view is not left
                // on a hidden tab. The status handlers raise this property, which makes the view
                // read it and trigger this.
                if (IsProfileManagementTabItemSelected && !atLeastOneDeviceIsPresent)
                {
                    IsProfileManagementTabItemSelected = false;
                    IsAboutTabItemSelected = true;
                }

                return atLeastOneDeviceIsPresent;
            }
        }

        public bool IsDeviceRecoveryTabVisible
        {
            get
            {
                // A selected recovery tab stays visible even when blurred or without devices, so
                // it is not pulled away while in use.
                if (IsDeviceRecoveryTabItemSelected)
                {
                    return true;
                }

                // Otherwise, for example, not blurred with HasDevices true gives visible, while
                // any blur hides it.
                return !_isBlurred && _firmwareRecoveryTabViewModel.HasDevices;
            }
        }

        public bool IsDeviceRecoveryTabItemSelected
        {
            get => _isDeviceRecoveryTabItemSelected;
            set
            {
                if (_isDeviceRecoveryTabItemSelected == value)
                {
                    return;
                }

                _isDeviceRecoveryTabItemSelected = value;
                RaisePropertyChangedEvent(nameof(IsDeviceRecoveryTabItemSelected));

                // Visibility is re-evaluated only on deselection, because while the tab is
                // selected the getter returns true regardless of blur or devices.
                if (!_isDeviceRecoveryTabItemSelected)
                {
                    RaisePropertyChangedEvent(nameof(IsDeviceRecoveryTabVisible));
                }
            }
        }

        public bool IsProfileManagementTabItemSelected
        {
            get => _isProfileManagementTabItemSelected;
            set
            {
                if (value == _isProfileManagementTabItemSelected)
                {
                    return;
                }

                _isProfileManagementTabItemSelected = value;
                RaisePropertyChangedEvent(nameof(IsProfileManagementTabItemSelected));
            }
        }

        public bool IsAboutTabItemSelected
        {
            get => _isAboutTabItemSelected;
            set
            {
                if (value == _isAboutTabItemSelected)
                {
                    return;
                }

                _isAboutTabItemSelected = value;
                RaisePropertyChangedEvent(nameof(IsAboutTabItemSelected));
            }
        }

        /// <summary>
        /// These view model setters have no equality check, so every assignment raises a change
        /// notification.
        /// </summary>
        public ProfileViewModel ViewModelProfile
        {
            get => _viewModelProfile;
            set
            {
                _viewModelProfile = value;
                RaisePropertyChangedEvent(nameof(ViewModelProfile));
            }
        }

        public FirmwareRecoveryTabViewModel ViewModelFirmwareRecovery
        {
            get => _firmwareRecoveryTabViewModel;
            set
            {
                _firmwareRecoveryTabViewModel = value;
                RaisePropertyChangedEvent(nameof(ViewModelFirmwareRecovery));
            }
        }

        public AboutViewModel ViewModelAbout
        {
            get => _viewModelAbout;
            set
            {
                _viewModelAbout = value;
                RaisePropertyChangedEvent(nameof(ViewModelAbout));
            }
        }

        public ControllerSprintPedalViewModel ViewModelControllerSprintPedal
        {
            get => _viewModelControllerSprint;
            set
            {
                _viewModelControllerSprint = value;
                RaisePropertyChangedEvent(nameof(ViewModelControllerSprintPedal));
            }
        }

        public ControllerHandBrakeV2ViewModel ViewModelControllerHandBrakeV2
        {
            get => _viewModelControllerHandBrakeV2;
            set
            {
                _viewModelControllerHandBrakeV2 = value;
                RaisePropertyChangedEvent(nameof(ViewModelControllerHandBrakeV2));
            }
        }

        public ControllerMagShiftViewModel ViewModelControllerMagShift
        {
            get => _viewModelControllerMagShift;
            set 
            {
                _viewModelControllerMagShift = value;
                RaisePropertyChangedEvent(nameof(ViewModelControllerMagShift));
            }
        }

        public ControllerMagShiftMiniViewModel ViewModelControllerMagShiftMini
        {
            get => _viewModelControllerMagShiftMini;
            set 
            {
                _viewModelControllerMagShiftMini = value;
                RaisePropertyChangedEvent(nameof(ViewModelControllerMagShiftMini));
            }
        }
        
        public ControllerWheelOneViewModel ViewModelControllerWheelOne
        {
            get => _viewModelControllerWheelOne;
            set 
            {
                _viewModelControllerWheelOne = value;
                RaisePropertyChangedEvent(nameof(ViewModelControllerWheelOne));
            }
        }

        public ControllerDisplayDashViewModel ViewModelControllerDisplayDash
        {
            get => _viewModelControllerDisplayDash;
            set
            {
                _viewModelControllerDisplayDash = value;
                RaisePropertyChangedEvent(nameof(ViewModelControllerDisplayDash));
            }
        }

        public ControllerUltimateViewModel ViewModelControllerUltimate
        {
            get => _viewModelControllerUltimate;
            set 
            {
                _viewModelControllerUltimate = value;
                RaisePropertyChangedEvent(nameof(ViewModelControllerUltimate));
            }
        }

        public ControllerRacecenterViewModel ViewModelControllerRacecenter
        {
            get => _viewModelControllerRacecenter;
            set
            {
                _viewModelControllerRacecenter = value;
                RaisePropertyChangedEvent(nameof(ViewModelControllerRacecenter));
            }
        }

        #region Preselection

        /// <summary>
        /// Plain auto-properties that raise no notification themselves; the detected setters raise
        /// it after setting them to true.
        /// </summary>
        public bool IsControllerSprintPedalSelected { get; set; }
        public bool IsControllerHandbrakeV2Selected { get; set; }
        public bool IsControllerUltimateSelected { get; set; }
        public bool IsControllerMagShiftSelected { get; set; }
        public bool IsControllerMagShiftMiniSelected { get; set; }
        public bool IsControllerRacecenterSelected { get; set; }
        public bool IsControllerWheelOneSelected { get; set; }
        public bool IsControllerDisplayDashSelected { get; set; }

        #endregion

        #region Is Detected Properties

        public bool IsControllerSprintPedalDetected
        {
            get => _isControllerSprintPedalDetected;
            private set
            {
                // No equality check: each assignment raises the notification. When the value is
                // true and AutomaticallyActivateConnectedDeviceTab is on, the device's tab is
                // preselected. The handlers assign true only when they create the view model, so
                // auto-selection happens on first detection only.
                _isControllerSprintPedalDetected = value;
                RaisePropertyChangedEvent(nameof(IsControllerSprintPedalDetected));

                if (value && _settings.SmartControl.AutomaticallyActivateConnectedDeviceTab)
                {
                    IsControllerSprintPedalSelected = true;
                    RaisePropertyChangedEvent(nameof(IsControllerSprintPedalSelected));
                }
            }
        }

        public bool IsControllerHandbrakeV2Detected
        {
            get => _isControllerHandbrakeV2Detected;
            private set
            {
                _isControllerHandbrakeV2Detected = value;
                RaisePropertyChangedEvent(nameof(IsControllerHandbrakeV2Detected));

                if (value && _settings.SmartControl.AutomaticallyActivateConnectedDeviceTab)
                {
                    IsControllerHandbrakeV2Selected = true;
                    RaisePropertyChangedEvent(nameof(IsControllerHandbrakeV2Selected));
                }
            }
        }

        /// <summary>
        /// Same pattern as sprint pedal detection: notify, then preselect the tab if the automatic
        /// activation setting is on.
        /// </summary>
        public bool IsControllerUltimateDetected
        {
            get => _isControllerUltimateDetected;
            set
            {
                _isControllerUltimateDetected = value;
                RaisePropertyChangedEvent(nameof(IsControllerUltimateDetected));

                if (value && _settings.SmartControl.AutomaticallyActivateConnectedDeviceTab)
                {
                    IsControllerUltimateSelected = true;
                    RaisePropertyChangedEvent(nameof(IsControllerUltimateSelected));
                }
            }
        }

        public bool IsControllerMagShiftDetected
        {
            get => _isControllerMagShiftDetected;
            set
            {
                _isControllerMagShiftDetected = value;
                RaisePropertyChangedEvent(nameof(IsControllerMagShiftDetected));

                if (value && _settings.SmartControl.AutomaticallyActivateConnectedDeviceTab)
                {
                    IsControllerMagShiftSelected = true;
                    RaisePropertyChangedEvent(nameof(IsControllerMagShiftSelected));
                }
            }
        }

        public bool IsControllerMagShiftMiniDetected
        {
            get => _isControllerMagShiftMiniDetected;
            set
            {
                _isControllerMagShiftMiniDetected = value;
                RaisePropertyChangedEvent(nameof(IsControllerMagShiftMiniDetected));

                if (value && _settings.SmartControl.AutomaticallyActivateConnectedDeviceTab)
                {
                    IsControllerMagShiftMiniSelected = true;
                    RaisePropertyChangedEvent(nameof(IsControllerMagShiftMiniSelected));
                }
            }
        }

        public bool IsControllerRacecenterDetected
        {
            get => _isControllerRacecenterDetected;
            set
            {
                _isControllerRacecenterDetected = value;
                RaisePropertyChangedEvent(nameof(IsControllerRacecenterDetected));

                if (value && _settings.SmartControl.AutomaticallyActivateConnectedDeviceTab)
                {
                    IsControllerRacecenterSelected = true;
                    RaisePropertyChangedEvent(nameof(IsControllerRacecenterSelected));
                }
            }
        }

        public bool IsControllerWheelOneDetected
        {
            get => _isControllerWheelOneDetected;
            set
            {
                _isControllerWheelOneDetected = value;
                RaisePropertyChangedEvent(nameof(IsControllerWheelOneDetected));

                if (value && _settings.SmartControl.AutomaticallyActivateConnectedDeviceTab)
                {
                    IsControllerWheelOneSelected = true;
                    RaisePropertyChangedEvent(nameof(IsControllerWheelOneSelected));
                }
            }
        }

        /// <summary>
        /// Same pattern as the other detected setters, for the display dash.
        /// </summary>
        public bool IsControllerDisplayDashDetected
        {
            get => _isControllerDisplayDashDetected;
            set
            {
                _isControllerDisplayDashDetected = value;
                RaisePropertyChangedEvent(nameof(IsControllerDisplayDashDetected));

                if (value && _settings.SmartControl.AutomaticallyActivateConnectedDeviceTab)
                {
                    IsControllerDisplayDashSelected = true;
                    RaisePropertyChangedEvent(nameof(IsControllerDisplayDashSelected));
                }
            }
        }

        #endregion

        private void HandleFirmwareRecoveryViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only HasDevices changes matter; other property changes of the recovery view model
            // are ignored.
            if (args.PropertyName.Equals(nameof(FirmwareRecoveryTabViewModel.HasDevices)))
            {
                RaisePropertyChangedEvent(nameof(IsDeviceRecoveryTabVisible));
            }
        }

        private void HandleSmartControlWindowBlurRequested(bool blurRequested)
        {
            // For example, a blur request of true with the recovery tab not selected hides that
            // tab until a later request of false.
            _isBlurred = blurRequested;
            RaisePropertyChangedEvent(nameof(IsDeviceRecoveryTabVisible));
        }

        /// <summary>
        ///     Due to the mix of USB IO (background thread) and User interface it is possible that propertychange notifications
        ///     are thrown on wrong thread.
        ///     Ensure this does not happen.
        /// </summary>
        private static EventWrapper<ESimDeviceStatus>.EventHandler CreateSynchronizedDeviceStatusChangedHandler(EventWrapper<ESimDeviceStatus>.EventHandler handler)
        {
            // Dispatcher.Invoke is synchronous, so the raising thread waits until the UI-thread
            // handler finishes. When Application.Current is null, the null-conditional skips the
            // call and the status change is not handled.
            return status => { Application.Current?.Dispatcher.Invoke(() => { handler(status); }); };
        }

        private static string GenerateTabHeaderString(IEvremexDevice device)
        {
            // For example, a device whose DeviceName is "Pedals" and that is not normally
            // available gets the header "⚠ Pedals".
            if (!device.IsNormallyAvailable)
            {
                return "⚠ " + device.DeviceName;
            }

            return device.DeviceName;
        }

        /// <summary>
        /// The status value is not used: the header and profile tab visibility read the device's
        /// IsNormallyAvailable directly. The order is header refresh, one-time view model creation
        /// under the lock, then profile tab visibility, which may have changed with this device's
        /// availability.
        /// </summary>
        private void HandleSprintDeviceStatusChanged(ESimDeviceStatus deviceStatus)
        {

            RaisePropertyChangedEvent(nameof(SimPedalsSprintTabHeaderString));
            
            lock (DuplicateViewModelPreventionLock)
            {
                if (ViewModelControllerSprintPedal == null)
                {
                    ViewModelControllerSprintPedal =
                        new ControllerSprintPedalViewModel(_simController.SimPedalsSprint, _smartControlProfileController);
                    IsControllerSprintPedalDetected = true;
                }
            }

            RaisePropertyChangedEvent(nameof(IsProfileManagementTabItemVisible));
        }
        
        /// <summary>
        /// Same sequence as the sprint handler, for the handbrake V2 device.
        /// </summary>
        private void HandleHandbrakeV2DeviceStatusChanged(ESimDeviceStatus deviceStatus)
        {
            RaisePropertyChangedEvent(nameof(SimHandbrakeV2TabHeaderString));
            
            lock (DuplicateViewModelPreventionLock)
            {
                if (ViewModelControllerHandBrakeV2 == null)
                {
                    ViewModelControllerHandBrakeV2 =
                        new ControllerHandBrakeV2ViewModel(_simController.SimHandbrakeV2, _smartControlProfileController);
                    IsControllerHandbrakeV2Detected = true;
                }
            }

            RaisePropertyChangedEvent(nameof(IsProfileManagementTabItemVisible));
        }
        
        private void HandleUltimatePlusDeviceStatusChanged(ESimDeviceStatus deviceStatus)
        {
            RaisePropertyChangedEvent(nameof(SimPedalsUltimateTabHeaderString));
            
            lock (DuplicateViewModelPreventionLock)
            {
                if (ViewModelControllerUltimate == null)
                {
                    ViewModelControllerUltimate =
                        new ControllerUltimateViewModel(_simController.SimPedalsUltimate, _smartControlProfileController);
                    IsControllerUltimateDetected = true;
                }
            }

            RaisePropertyChangedEvent(nameof(IsProfileManagementTabItemVisible));
        }

        /// <summary>
        /// Same sequence as the sprint handler, for the MagShift device.
        /// </summary>
        private void HandleOnMagShiftDeviceStatusChanged(ESimDeviceStatus deviceStatus)
        {
            RaisePropertyChangedEvent(nameof(MagShiftTabHeaderString));
            
            lock (DuplicateViewModelPreventionLock)
            {
                if (ViewModelControllerMagShift == null)
                {
                    ViewModelControllerMagShift =
                        new ControllerMagShiftViewModel(_simController.SimMagShift, _smartControlProfileController);
                    IsControllerMagShiftDetected = true;
                }
            }

            RaisePropertyChangedEvent(nameof(IsProfileManagementTabItemVisible));
        }

        private void HandleRaceCenterEditionDeviceStatusChanged(ESimDeviceStatus deviceStatus)
        {
            RaisePropertyChangedEvent(nameof(SimPedalsRacecenterTabHeaderString));
            
            lock (DuplicateViewModelPreventionLock)
            {
                if (ViewModelControllerRacecenter == null)
                {
                    ViewModelControllerRacecenter =
                        new ControllerRacecenterViewModel(_simController.SimPedalsRacecenter, _smartControlProfileController);
                    IsControllerRacecenterDetected = true;
                }
            }

            RaisePropertyChangedEvent(nameof(IsProfileManagementTabItemVisible));
        }

        private void HandleMagShiftMiniDeviceStatusChanged(ESimDeviceStatus deviceStatus)
        {
            RaisePropertyChangedEvent(nameof(MagShiftMiniTabHeaderString));
            
            lock (DuplicateViewModelPreventionLock)
            {
                if (ViewModelControllerMagShiftMini == null)
                {
                    ViewModelControllerMagShiftMini =
                        new ControllerMagShiftMiniViewModel(_simController.SimMagShiftMini, _smartControlProfileController);
                    IsControllerMagShiftMiniDetected = true;
                }
            }

            RaisePropertyChangedEvent(nameof(IsProfileManagementTabItemVisible));
        }

        /// <summary>
        /// Only the dongle's status drives this handler, yet the view model below is given both the
        /// dongle and the wheel.
        /// </summary>
        private void HandleOneDongleDeviceStatusChanged(ESimDeviceStatus _)
        {
            RaisePropertyChangedEvent(nameof(SimWheelOneTabHeaderString));
            
            lock (DuplicateViewModelPreventionLock)
            {
                if (ViewModelControllerWheelOne == null)
                {
                    ViewModelControllerWheelOne =
                        new ControllerWheelOneViewModel(_simController.SimWheelOneDongle, _simController.SimWheelOneWheel, _smartControlProfileController);
                    IsControllerWheelOneDetected = true;
                }
            }

            RaisePropertyChangedEvent(nameof(IsProfileManagementTabItemVisible));
        }

        private void HandleDisplayDashDeviceStatusChanged(ESimDeviceStatus _)
        {
            RaisePropertyChangedEvent(nameof(SimDisplayDashTabHeaderString));
            
            lock (DuplicateViewModelPreventionLock)
            {
                if (ViewModelControllerDisplayDash == null)
                {
                    ViewModelControllerDisplayDash =
                        new ControllerDisplayDashViewModel(_simController.SimDisplayDash, _smartControlProfileController);
                    IsControllerDisplayDashDetected = true;
                }
            }

            RaisePropertyChangedEvent(nameof(IsProfileManagementTabItemVisible));
        }

        private void HandleDatabaseInitialization(EDatabaseInitializationStatus databaseInitializationStatus, string initializationMessage)
        {
            // An Ok status leaves startup running; any other status shows the error and shuts
            // down.
            if (databaseInitializationStatus == EDatabaseInitializationStatus.Ok)
            {
                return;
            }

            // The text is the status description, a space, a blank line, "Exception message:", a
            // line break, then the exception text from Initialization.
            MessageBox.Show(
                databaseInitializationStatus.GetDescription() + " " +
                "\r\n\r\nException message:" +
                "\r\n"  +
                initializationMessage,
                "SmartControl", 
                MessageBoxButton.OK,
                MessageBoxImage.Error);

            // The null-conditional is needed because, when called from the constructor,
            // _simController is not yet created.
            _simController?.StopScanning();
            // Exit code 1 marks the failed start.
            Application.Current.Shutdown(1);
        }

        public async Task<bool> ShouldApplicationBeClosed()
        {
            // The profile view model decides whether shutdown is interrupted; if it is, the window
            // stays open and scanning keeps running.
            bool shutdownIsInterrupted = await ViewModelProfile.IsShutdownInterrupted();
            if (shutdownIsInterrupted)
            {
                return false;
            }
            // Scanning is stopped only once closing is allowed to proceed.
            _simController.StopScanning();
            return true;
        }
    }
}
