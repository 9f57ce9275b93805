/*
 * Backs a dialog that lists connected HID joysticks and gamepads that the active profile does not
 * use yet, and stores the one the user picks. UpdateListOfHidDevices resets the selection and
 * list, then scans on a background task and adds each device that passes the filters through the
 * dispatcher captured at construction. When the scan ends, it raises a change for
 * OemNamesOfInputDevices and selects the first entry. SelectedInputDevicesId is a position in
 * AvailableInputDevices and also a key in OemNamesOfInputDevices. The add command checks that
 * index again, rescans if any check fails, and otherwise saves the device and raises the refresh
 * and close events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using HidSharp;
using LibEvremex.Database;
using LibEvremex.Database.Model;
using LibEvremex.Instrumentation;
using LibMvvm;
using NLog;
using SmartControlLive.Model;
using SmartControlLive.Properties;
using NotSupportedException = System.NotSupportedException;

namespace SmartControlLive.ViewModel {
    public class AddInputDeviceViewModel : ObservableObject {
        /// <summary>
        /// HID usage values compared with the raw report descriptor: usage page 0x01 (Generic
        /// Desktop) with usage 0x04 (Joystick) or 0x05 (Gamepad).
        /// </summary>
        private const int HidUsagePagesGenericDesktopPage = 0x01;
        private const int HidGenericDesktopPageJoystick = 0x04;
        private const int HidGenericDesktopPageGamepad = 0x05;
        /// <summary>
        /// Fixed offsets that assume the descriptor opens with a short Usage Page item followed by
        /// a short Usage item, so each value byte comes right after its one-byte prefix (prefix at
        /// 0, page at 1, prefix at 2, usage at 3).
        /// </summary>
        private const int HidReportDescriptorUsagepageByte = 1;
        private const int HidReportDescriptorUsageByte = 3;

        // We need some indices here, but the indices of the HidDevices will change after modifications and using
        // an int is easier to work with instead of copying the HidDevice object and checking if it is deleted or not.
        private int _selectedInputDevicesId;
        /// <summary>
        /// Mutated in place by Clear and Add without raising a change for this property; the view
        /// learns of new contents from the OemNamesOfInputDevices change raised when a scan ends.
        /// </summary>
        private List<HidDevice> _availableInputDevices = new List<HidDevice>();
        private bool _isAddButtonEnabled;
        private bool _isSearchingForDevices;
        private readonly AddInputDeviceViewModelInstrumentation _instrumentation = new AddInputDeviceViewModelInstrumentation();
        private bool _isInputDeviceSelected;
        private bool _isInputDeviceSelectionEnabled;
        /// <summary>
        /// Captured on the constructing thread; the background scan marshals every list and
        /// property update onto this dispatcher.
        /// </summary>
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        /// <summary>
        /// The backing field starts at 0, so setting -1 counts as a change and recomputes
        /// IsAddButtonEnabled to false. Because the first scan is started through Task.Run, its
        /// initial resets run on a pool thread.
        /// </summary>
        public AddInputDeviceViewModel() {
            // Default value is -1 to indicate that no joystick is selected.
            SelectedInputDevicesId = -1;

            // Update the list of input devices. This call is run async and updates the list when it is done.
            Task.Run(UpdateListOfHidDevices);
        }

        public List<HidDevice> AvailableInputDevices {
            get => _availableInputDevices;
            set {
                _availableInputDevices = value;
                RaisePropertyChangedEvent(nameof(AvailableInputDevices));
            }
        }

        /// <summary>
        /// The add button is enabled only while the index is inside the list. For example, with two
        /// devices, 1 enables it, while 2 or -1 disables it. The check runs only when the value
        /// actually changes.
        /// </summary>
        public int SelectedInputDevicesId {
            get => _selectedInputDevicesId;
            set {
                if (SetField(ref _selectedInputDevicesId, value)) {
                    IsAddButtonEnabled = _selectedInputDevicesId >= 0 &&
                                         _selectedInputDevicesId < AvailableInputDevices.Count;
                }
            }
        }

        public bool IsAddButtonEnabled {
            get => _isAddButtonEnabled;
            set => SetField(ref _isAddButtonEnabled, value);
        }

        public bool IsNotSearchingForDevices => !IsSearchingForDevices;

        public bool IsSearchingForDevices {
            get => _isSearchingForDevices;
            set {
                if (SetField(ref _isSearchingForDevices, value))
                    RaisePropertyChangedEvent(nameof(IsNotSearchingForDevices));
            }
        }

        public bool IsInputDeviceSelected {
            get => _isInputDeviceSelected;
            set => SetField(ref _isInputDeviceSelected, value);
        }

        public bool IsInputDeviceSelectionEnabled {
            get => _isInputDeviceSelectionEnabled;
            set => SetField(ref _isInputDeviceSelectionEnabled, value);
        }

        /// <summary>
        /// Each read creates a new DelegateCommand instance.
        /// </summary>
        public ICommand CancelCommand => new DelegateCommand(HandleCancelCommand);

        public ICommand AddDeviceCommand => new DelegateCommand(HandleAddDeviceCommand);

        public ICommand UpdateInputDeviceListCommand => new DelegateCommand(HandleUpdateInputDeviceListCommand);

        /// <summary>
        /// Maps list position to product name, for example devices [A, B] give {0: "A", 1: "B"}, so
        /// a key equals the device's index in AvailableInputDevices. The dictionary is rebuilt on
        /// every read and queries each device's product name again.
        /// </summary>
        public Dictionary<int, string> OemNamesOfInputDevices {
            get {
                var key = 0;
                return Enumerable.ToDictionary(
                          Enumerable.Select(
                              AvailableInputDevices,
                              inputDevice => inputDevice.GetProductName()),
                          // The key is a counter starting at 0, so an input device in the selection dialog can be uniquely identified.
                          productName => key++);
            }
        }

        private void HandleUpdateInputDeviceListCommand() {
            UpdateListOfHidDevices();
        }

        private static void HandleCancelCommand() {
            SystemEvents.GetInstance.CloseAddInputDeviceDialogWindow.Raise(new object());
        }

        /// <summary>
        /// Each check guards the next step: the range check keeps the indexer below from throwing,
        /// and any failed check triggers a rescan instead of an add.
        /// </summary>
        private void HandleAddDeviceCommand() {
            if (SelectedInputDevicesId < 0 || SelectedInputDevicesId  >= AvailableInputDevices.Count) {
                UpdateListOfHidDevices();
                return;
            }

            if (!OemNamesOfInputDevices.TryGetValue(SelectedInputDevicesId, out var inputDeviceName)) {
                UpdateListOfHidDevices();
                return;
            }

            var selectedInputDeviceLocal = AvailableInputDevices[SelectedInputDevicesId];
            if (selectedInputDeviceLocal == null) {
                UpdateListOfHidDevices();
                return;
            }

            if (!TryGetDeviceIdentifier(selectedInputDeviceLocal, out var identifier)) {
                UpdateListOfHidDevices();
                return;
            }

            // Contains is case-sensitive, so the identifier needs lowercase "vid" and "pid".
            if (!identifier.Contains("vid") || !identifier.Contains("pid")) {
                UpdateListOfHidDevices();
                return;
            }

            // Any exception from the database call is discarded, and the list-changed and close
            // events below are raised either way.
            try {
                DatabaseAccess.AddJoystick(SmartControlLiveProfile.ActiveProfileId, inputDeviceName, selectedInputDeviceLocal.VendorID.ToString(), selectedInputDeviceLocal.ProductID.ToString(), identifier);
            }
            catch { }

            SystemEvents.GetInstance.InputDeviceListChanged.Raise(new object());
            SystemEvents.GetInstance.CloseAddInputDeviceDialogWindow.Raise(new object());
        }

        /// <summary>
        /// The flag stops a second scan from starting while one is in progress. The selection is
        /// reset before the list is cleared, so the index never points past the end of the emptied
        /// list.
        /// </summary>
        public void UpdateListOfHidDevices() {
            if (IsSearchingForDevices)
                return;

            IsSearchingForDevices = true;

            IsAddButtonEnabled = false;
            SelectedInputDevicesId = -1;
            AvailableInputDevices.Clear();

            IsInputDeviceSelected = false;

            Task.Run(() => {
                var hidDevices = DeviceList.Local.GetHidDevices();
                // Joysticks already stored for the active profile are loaded once per scan and
                // used to skip devices already in use.
                var inputDevices = DatabaseAccess.LoadJoystickDevices(SmartControlLiveProfile.ActiveProfileId);

                // Each filter logs its reason through the instrumentation and skips the device. A
                // device is kept only if it reports a joystick or gamepad usage, has a non-empty
                // product name, has a parsable path and is not already stored.
                foreach (var hidDevice in hidDevices) {
                    try {
                        var hidReportDescriptor = hidDevice.GetRawReportDescriptor();
                        var usagePage = hidReportDescriptor[HidReportDescriptorUsagepageByte];
                        var usage = hidReportDescriptor[HidReportDescriptorUsageByte];

                        if (usagePage != HidUsagePagesGenericDesktopPage ||
                            (usage != HidGenericDesktopPageJoystick && usage != HidGenericDesktopPageGamepad)) {
                            _instrumentation.HidDeviceNotSupported(hidDevice, usagePage, usage);
                            continue;
                        }

                        if (hidDevice.GetProductName() == string.Empty) {
                            _instrumentation.HidDeviceProvidesNoProductName(hidDevice);
                            continue;
                        }

                        if (!TryGetDeviceIdentifier(hidDevice, out var identifier)) {
                            _instrumentation.FailedToParseHidDevicePath(hidDevice);
                            continue;
                        }

                        if (inputDevices.Exists(d => d.Identifiers == identifier)) {
                            _instrumentation.HidDeviceAlreadyUsedInPreset(hidDevice, identifier);
                            continue;
                        }

                        // Invoke is synchronous, so AvailableInputDevices is changed only on the
                        // dispatcher thread.
                        _dispatcher.Invoke(() => {
                            AvailableInputDevices.Add(hidDevice);
                        });
                    } catch (NotSupportedException notSupportedException) {
                        _instrumentation.NotSupportedExceptionOccurredWhileObtainingReportDescriptor(notSupportedException, hidDevice);
                    } catch (Exception exception) {
                        _instrumentation.ExceptionOccurredWhileLookingForAvailableHidDevices(exception, hidDevice);
                    }
                }

                // Example: if three devices survive the filters, selection is enabled and index 0
                // is chosen, which also enables the add button because 0 < 3; with none, the index
                // stays -1.
                _dispatcher.Invoke(() => {
                    IsSearchingForDevices = false;
                    RaisePropertyChangedEvent(nameof(OemNamesOfInputDevices));
                    IsInputDeviceSelectionEnabled = AvailableInputDevices.Count > 0;
                    SelectedInputDevicesId = IsInputDeviceSelectionEnabled ? 0 : -1;
                });            
            }).ContinueWith(task => {
                LogManager.GetCurrentClassLogger().Error(task.Exception, "Exception occurred while looking for available HID devices.");
                _dispatcher.Invoke(() => IsSearchingForDevices = false);
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Returns only the text between the first and second '#' of DevicePath. A path with no '#'
        /// yields null from ElementAtOrDefault, so the method returns false; an empty second
        /// segment also returns false.
        /// </summary>
        private static bool TryGetDeviceIdentifier(in HidDevice device, out string identifier) {
            /* The DevicePath property has something like the following format:
             * \\?\hid#vid_045e&pid_02e0&ig_00#8&6ce08f8&3&0000#...
             * The Identifier variable will contain the Vendor ID, Product ID and parts of the Instance code, such that it contains:
             * vid_045e&pid_02e0&ig_00#8&6ce08f8&3
             */
            identifier = device.DevicePath.Split('#').ElementAtOrDefault(1);
            return !string.IsNullOrEmpty(identifier);
        }

    }

    /// <summary>
    /// Log messages for each skip or failure reason in the device scan, written through the
    /// inherited _logger. Filter skips are logged at Debug, an unparsable path at Warn, and
    /// exceptions at Error.
    /// </summary>
    public class AddInputDeviceViewModelInstrumentation : InstrumentationBase<AddInputDeviceViewModel> {
        public void HidDeviceNotSupported(HidDevice hidDevice, byte usagePage, byte usage) {
            _logger.Debug("HID device not supported. Product name: {ProductName}, Vendor ID: {VendorId}, Product ID: {ProductId}, Usage page: {UsagePage}, Usage: {Usage}.",
                TryGetProductName(hidDevice), hidDevice.VendorID, hidDevice.ProductID, usagePage, usage);
        }

        public void HidDeviceProvidesNoProductName(HidDevice hidDevice) {
            _logger.Debug("The HID device provides no product name. Product name: {ProductName}, Vendor ID: {VendorId}, Product ID: {ProductId}.",
                TryGetProductName(hidDevice), hidDevice.VendorID, hidDevice.ProductID);
        }

        public void HidDeviceAlreadyUsedInPreset(HidDevice hidDevice, string identifier) {
            _logger.Debug("The HID device is already used in a preset. Product name: {ProductName}, Vendor ID: {VendorId}, Product ID: {ProductId}, Identifier: {Identifier}, Device path: {DevicePath}.",
                TryGetProductName(hidDevice), hidDevice.VendorID, hidDevice.ProductID, identifier, hidDevice.DevicePath);
        }

        public void FailedToParseHidDevicePath(HidDevice hidDevice) {
            _logger.Warn("Failed to parse the HID device path string. Product name: {ProductName}, Vendor ID: {VendorId}, Product ID: {ProductId}, Device path: {DevicePath}.",
                TryGetProductName(hidDevice), hidDevice.VendorID, hidDevice.ProductID, hidDevice.DevicePath);
        }

        public void NotSupportedExceptionOccurredWhileObtainingReportDescriptor(NotSupportedException notSupportedException, HidDevice hidDevice) {
            _logger.Error(notSupportedException,
                "NotSupportedException occurred while obtaining the report descriptor of the HID device. Product name: {ProductName}, Vendor ID: {VendorId}, Product ID: {ProductId}.",
                TryGetProductName(hidDevice), hidDevice.VendorID, hidDevice.ProductID);
        }

        public void ExceptionOccurredWhileLookingForAvailableHidDevices(Exception exception, HidDevice hidDevice) {
            _logger.Error(exception,
                "Exception occurred while looking for available HID devices. Product name: {ProductName}, Vendor ID: {VendorId}, Product ID: {ProductId}.",
                TryGetProductName(hidDevice), hidDevice.VendorID, hidDevice.ProductID);
        }

        /// <summary>
        /// Falls back to a fixed text when reading the name throws IOException, so writing the log
        /// entry does not fail for that case; other exception types propagate to the caller.
        /// </summary>
        private string TryGetProductName(HidDevice hidDevice) {
            try {
                return hidDevice.GetProductName();
            }
            catch (System.IO.IOException ioException) {
                _logger.Warn(ioException, "Could not retrieve device name. Vendor ID: {VendorID}, Product ID: {ProductID}.",
                    hidDevice.VendorID, hidDevice.ProductID);
                return "Unknown device name";
            }
        }
    }
}
