/*
 * Drives a modal, step-by-step firmware update wizard in which the current step decides which page
 * UserControl is shown and which button row is visible and enabled. Each page gets this view model
 * as its DataContext. Busy steps do their device work on a background task and finish by calling
 * Goto with a success or error step, and Goto re-enters OnStepChanged on the UI dispatcher.
 * ShowWindow opens the window. OnWindowOpened and OnWindowClosed attach and detach the updater
 * log, the device firmware-version observer and the blur-request subscription. At most one
 * SimpleAwaiter poll is live at a time, and closing the window stops it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using LibEvremex.Framework;
using LibEvremex.FirmwareUpdate;
using LibEvremex.FirmwareUpdate.Xml;
using LibEvremex.Interface;
using LibEvremex.Model;
using SmartControl.FirmwareUpdate.View;
using SmartControl.FirmwareUpdate.View.Pages;
using SmartControl.FirmwareUpdate.View.Pages.Busy;
using SmartControl.FirmwareUpdate.View.Pages.Error;
using SmartControl.ViewModels.Framework;
using Version = LibEvremex.Model.Version;

namespace SmartControl.FirmwareUpdate.ViewModel
{
    /// <summary>
    /// The Next button adds 1 to the underlying value, so the positive values must stay consecutive
    /// and in wizard order. The negative values are only reached when a Show* method is handed one
    /// as its error target.
    /// </summary>
    public enum EFirmwareUpdateStep
    {
        Landing = 0,
        ExtractFirmwarePackage = 1,
        ReadyForUpdate = 2,
        WaitForBootloader = 3,
        TransmitFirmware = 4,
        RebootDevice = 5,
        Done = 6,
        DeviceApplicationDetectionTimedOut = -1,
        DeviceBootloaderDetectionTimedOut = -2,
        FailedToExtractPackage = -3,
        GenericError = -4,
    }
    
    /// <summary>
    /// Subclasses supply the step enum and the three abstract hooks. The base class owns the pages,
    /// the button state, the polling and the window lifetime.
    /// </summary>
    public abstract class FirmwareUpdateWindowViewModelBase<TStep> : IWindowViewModel, INotifyPropertyChanged
        where TStep : Enum, IComparable
    {
        private readonly IEvremexDevice _device;
        protected readonly FirmwareUpdaterBase FirmwareUpdater;

        private ICommand _okCommand = DelegateCommand.Empty;
        private UserControl? _content;
        /// <summary>
        /// The single live poll. Await replaces it, and OnWindowClosed stops and disposes it so
        /// that no timed callback fires after closing.
        /// </summary>
        private SimpleAwaiter? _currentAwaiter;
        private Version? _currentDeviceFirmwareVersion;
        private string? _firmwarePackageFilepath;
        private bool _isCancelEnabled;
        private bool _isCancelPreviousNextButtonRowVisible;
        private bool _isCloseButtonEnabled;
        private bool _isNextStepEnabled;
        private bool _isOkButtonEnabled;
        private bool _isOkButtonRowVisible;
        private bool _isPreviousStepEnabled;
        /// <summary>
        /// Set by ShowWindow and cleared by CloseWindow. Close does nothing while it is null.
        /// </summary>
        private FirmwareUpdateWizardWindow? _window;

        protected FirmwareUpdateWindowViewModelBase(IEvremexDevice device, FirmwareUpdaterBase firmwareUpdater, string wizardTitle)
        {
            this._device = device;
            this.FirmwareUpdater = firmwareUpdater;

            this.WizardTitle = wizardTitle;
        }

        /// <summary>
        /// Only written inside Goto, on the UI dispatcher, immediately before OnStepChanged runs.
        /// </summary>
        protected TStep CurrentStep { get; private set; }

        public string DeviceName => this._device.DeviceSpec.Name;
        public string WizardTitle { get; }

        /// <summary>
        /// Only ever appended to, one bullet line per updater log message, so it grows for the life
        /// of the view model.
        /// </summary>
        public string UpdateLog { get; private set; } = string.Empty;

        /// <summary>
        /// A new DelegateCommand is built on each read. These command properties hold no state of
        /// their own.
        /// </summary>
        public ICommand ShowWindowCommand => new DelegateCommand(this.ShowWindow);
        public ICommand ShowSelectFirmwarePackageFileCommand => new DelegateCommand(this.ShowSelectFirmwarePackageFilePicker);

        public ICommand NextStepCommand => new DelegateCommand(this.OnNextStepButtonPressed);
        public ICommand PreviousStepCommand => new DelegateCommand(this.OnPreviousStepButtonPressed);
        public ICommand CancelCommand => new DelegateCommand(this.OnCancelButtonPressed);

        /// <summary>
        /// Starts as DelegateCommand.Empty. SetButtonControlsToOk swaps it for either a custom
        /// action or CloseWindowCommand.
        /// </summary>
        public ICommand OkCommand
        {
            get => this._okCommand;
            private set => this.SetField(ref this._okCommand, value);
        }

        public bool IsCancelEnabled
        {
            get => this._isCancelEnabled;
            protected set => this.SetField(ref this._isCancelEnabled, value);
        }

        public bool IsPreviousStepEnabled
        {
            get => this._isPreviousStepEnabled;
            protected set => this.SetField(ref this._isPreviousStepEnabled, value);
        }

        public bool IsNextStepEnabled
        {
            get => this._isNextStepEnabled;
            protected set => this.SetField(ref this._isNextStepEnabled, value);
        }


        public bool IsOkButtonEnabled
        {
            get => this._isOkButtonEnabled;
            protected set => this.SetField(ref this._isOkButtonEnabled, value);
        }

        public bool IsCloseButtonEnabled
        {
            get => this._isCloseButtonEnabled;
            protected set => this.SetField(ref this._isCloseButtonEnabled, value);
        }

        public bool IsOkButtonRowVisible
        {
            get => this._isOkButtonRowVisible;
            protected set => this.SetField(ref this._isOkButtonRowVisible, value);
        }

        public bool IsCancelPreviousNextButtonRowVisible
        {
            get => this._isCancelPreviousNextButtonRowVisible;
            protected set => this.SetField(ref this._isCancelPreviousNextButtonRowVisible, value);
        }

        public UserControl? Content
        {
            get => this._content;
            private set => this.SetField(ref this._content, value);
        }

        public string? FirmwarePackageFilepath
        {
            get => this._firmwarePackageFilepath;
            set => this.SetField(ref this._firmwarePackageFilepath, value);
        }

        /// <summary>
        /// The setter also raises change notifications for the two comparison properties, because
        /// they are computed and have no setter of their own.
        /// </summary>
        public Version? CurrentDeviceFirmwareVersion
        {
            get => this._currentDeviceFirmwareVersion;
            protected set
            {
                this.SetField(ref this._currentDeviceFirmwareVersion, value);
                this.OnPropertyChanged(nameof(this.AreFirmwareVersionsSame));
                this.OnPropertyChanged(nameof(this.IsFirmwareNewer));
            }
        }

        public Version? AvailableDeviceFirmwareVersion => this.FirmwareUpdater.LatestFirmwareInPackage?.GetVersion();
        /// <summary>
        /// Each note becomes a bullet line that is then concatenated. For example, notes "A" and
        /// "B" give "• A\r\n• B\r\n".
        /// </summary>
        public string AvailableDeviceFirmwareReleaseNotes => this.LatestFirmware == null ? string.Empty : this.LatestFirmware.ReleaseNote.Select(note => $"• {note}\r\n").Aggregate((acc, note) => acc + note);
        /// <summary>
        /// Year, month and day are joined with '/' in that order. The result is empty when the
        /// updater has no latest firmware.
        /// </summary>
        public string AvailableDeviceFirmwareReleaseDate => this.LatestFirmware == null ? string.Empty : $"{this.LatestFirmware.ReleaseDateYear}/{this.LatestFirmware.ReleaseDateMonth}/{this.LatestFirmware.ReleaseDateDay}";
        private FirmwareVersion? LatestFirmware => this.FirmwareUpdater.LatestFirmwareInPackage;

        /// <summary>
        /// Both versions must be known. When both are, equality uses the Version type's ==
        /// operator.
        /// </summary>
        public bool AreFirmwareVersionsSame => this.CurrentDeviceFirmwareVersion != null && this.AvailableDeviceFirmwareVersion != null && this.CurrentDeviceFirmwareVersion == this.AvailableDeviceFirmwareVersion;
        /// <summary>
        /// Returns false whenever the device's current version is unknown.
        /// </summary>
        public bool IsFirmwareNewer => this.CurrentDeviceFirmwareVersion != null && this.AvailableDeviceFirmwareVersion > this.CurrentDeviceFirmwareVersion;

        /// <summary>
        /// Dispatcher.Invoke runs the action synchronously on the application's UI thread and
        /// blocks the calling thread until it finishes.
        /// </summary>
        private static void Synchronized(Action action) => Application.Current.Dispatcher.Invoke(action);

        protected abstract void OnStepChanged();
        protected abstract void OnNextStepButtonPressed();
        protected abstract void OnPreviousStepButtonPressed();

        public event PropertyChangedEventHandler? PropertyChanged;

        public ICommand CloseWindowCommand => new DelegateCommand(this.CloseWindow);

        /// <summary>
        /// Undoes OnWindowOpened. The blur handler is unsubscribed before false is raised;
        /// otherwise the handler would answer that false by raising true again and leave the main
        /// window blurred.
        /// </summary>
        public virtual void OnWindowClosed()
        {
            this.FirmwareUpdater.LogEvent -= this.HandleFirmwareUpdaterLogMessage;
            this._device.FirmwareVersion.RemoveObserver(this.HandleFirmwareVersionChanged);
            this._currentAwaiter?.Stop();
            this._currentAwaiter?.Dispose();

            ApplicationEvents.Instance.BlurSmartControlWindowRequest.Unsubscribe(BlurRequestHandler);
            ApplicationEvents.Instance.BlurSmartControlWindowRequest.Raise(false);

            this.AfterClosed();
        }

        /// <summary>
        /// Blur is raised before subscribing. While the wizard is open, the subscribed handler
        /// counters any un-blur request with a fresh blur request.
        /// </summary>
        public virtual void OnWindowOpened()
        {
            this.FirmwareUpdater.LogEvent += this.HandleFirmwareUpdaterLogMessage;
            this._device.FirmwareVersion.Observe(this.HandleFirmwareVersionChanged);

            ApplicationEvents.Instance.BlurSmartControlWindowRequest.Raise(true);
            ApplicationEvents.Instance.BlurSmartControlWindowRequest.Subscribe(BlurRequestHandler);

            this.OnOpened();
        }

        /// <summary>
        /// UpdateLog has a plain auto-property setter, so the change notification is raised here by
        /// hand.
        /// </summary>
        private void HandleFirmwareUpdaterLogMessage(string logMessage)
        {
            this.UpdateLog += $"• {logMessage}\r\n";
            this.OnPropertyChanged(nameof(this.UpdateLog));
        }

        /// <summary>
        /// Any request to un-blur is answered by raising true on the current thread's dispatcher.
        /// This keeps the main window blurred until OnWindowClosed unsubscribes the handler.
        /// </summary>
        private static void BlurRequestHandler(bool blurRequested)
        {
            if (!blurRequested)
            {
                Dispatcher.CurrentDispatcher.Invoke(() => ApplicationEvents.Instance.BlurSmartControlWindowRequest.Raise(true));
            }
        }

        protected virtual void OnOpened()
        {
        }

        protected virtual void AfterClosed()
        {
        }

        /// <summary>
        /// If the device is sitting in its bootloader, the method tries to reboot it back to the
        /// application. Exceptions from both the probe and the reboot are swallowed so that closing
        /// still proceeds. CloseWindow only acts when IsCloseButtonEnabled is true.
        /// </summary>
        protected virtual void OnCancelButtonPressed()
        {
            try
            {
                if (this.IsDeviceBootloaderOnline())
                {
                    this.FirmwareUpdater.RebootToApplication();
                }
            }
            catch
            {
                /* Ignoring the Exception */
            }

            this.CloseWindowCommand?.Execute(null);
        }

        /// <summary>
        /// Used as the poll predicate while waiting for the device to come back after the final
        /// reboot.
        /// </summary>
        protected virtual bool IsDeviceApplicationOnline() => this._device.IsNormallyAvailable;
        
        /// <summary>
        /// Used both as the poll predicate after RebootToBootloader and as the check before a
        /// cancel-time reboot.
        /// </summary>
        protected virtual bool IsDeviceBootloaderOnline() => this.FirmwareUpdater.TryAccessBootloader();

        /// <summary>
        /// The previous awaiter is stopped and disposed first, so only the most recently started
        /// poll can still call onSuccess or onTimeout.
        /// </summary>
        protected void Await(Func<bool> predicate, TimeSpan interval, TimeSpan timeout, Action onSuccess, Action onTimeout)
        {
            this._currentAwaiter?.Stop();
            this._currentAwaiter?.Dispose();

            this._currentAwaiter = SimpleAwaiter.AwaitNow(predicate, interval, timeout, onSuccess, onTimeout);
        }

        /// <summary>
        /// The Close button mirrors Cancel, so a step that disables Cancel also makes CloseWindow a
        /// no-op.
        /// </summary>
        protected void SetButtonControlsToCancelPreviousNext(bool isCancelEnabled, bool isPreviousStepEnabled, bool isNextStepEnabled)
        {
            this.IsCancelPreviousNextButtonRowVisible = true;
            this.IsOkButtonRowVisible = false;

            this.IsCancelEnabled = isCancelEnabled;
            this.IsPreviousStepEnabled = isPreviousStepEnabled;
            this.IsNextStepEnabled = isNextStepEnabled;
            this.IsCloseButtonEnabled = this.IsCancelEnabled;
        }

        /// <summary>
        /// OK and Close are both enabled. With no onOk action, OK simply closes the window.
        /// </summary>
        protected void SetButtonControlsToOk(Action? onOk = null)
        {
            this.IsCancelPreviousNextButtonRowVisible = false;
            this.IsOkButtonRowVisible = true;

            this.IsOkButtonEnabled = true;
            this.IsCloseButtonEnabled = this.IsOkButtonEnabled;

            this.OkCommand = onOk != null ? new DelegateCommand(onOk) : this.CloseWindowCommand;
        }

        /// <summary>
        /// Builds a new page instance on every call, bound to this view model. It creates a WPF
        /// control, so callers reach it through Goto on the UI thread.
        /// </summary>
        protected void ChangePage<TUserControl>() where TUserControl : UserControl, new() =>
            this.Content = new TUserControl() { DataContext = this };

        /// <summary>
        /// This is the only way steps change. Background tasks and awaiter callbacks call it, and
        /// Invoke blocks them until the next page and its buttons are set up.
        /// </summary>
        protected void Goto(TStep step)
        {
            Synchronized(() =>
            {
                this.CurrentStep = step;
                this.OnStepChanged();
            });
        }
        
        /// <summary>
        /// Leaves the state untouched and returns false unless the default path is non-empty and
        /// the file exists. When it succeeds, it stores the path and enables Next.
        /// </summary>
        private bool TryFindFirmwarePackage()
        {
            var defaultPath = Model.FirmwarePackageUtil.TryGetDefaultFirmwarePackage();
            if (string.IsNullOrEmpty(defaultPath) || !System.IO.File.Exists(defaultPath))
            {
                return false;
            }

            this.FirmwarePackageFilepath = defaultPath;

            this.IsCancelEnabled = true;
            this.IsPreviousStepEnabled = false;
            this.IsNextStepEnabled = true;

            return true;
        }

        /// <summary>
        /// An empty picker result keeps any earlier path. Next is enabled only when some path is
        /// held after the call.
        /// </summary>
        private void ShowSelectFirmwarePackageFilePicker()
        {
            var file = Model.FirmwarePackageUtil.AskUserForFirmwarePackageFilepath();
            if (!string.IsNullOrEmpty(file))
            {
                this.FirmwarePackageFilepath = file;
            }

            var canGoNext = !string.IsNullOrEmpty(this.FirmwarePackageFilepath);
            if (!canGoNext)
            {
                this.IsNextStepEnabled = false;
                return;
            }

            this.IsCancelEnabled = true;
            this.IsPreviousStepEnabled = false;
            this.IsNextStepEnabled = true;
        }

        /// <summary>
        /// Throws if the application has no main window. The main window is set as owner, and
        /// ShowDialog blocks until the wizard closes. The Loaded and Closed handlers raise blur on
        /// and off.
        /// </summary>
        public void ShowWindow()
        {
            var mainWindow = Application.Current.MainWindow;
            if (mainWindow == null)
            {
                throw new Exception("The current application has no accesible main window");
            }

            this._window = new FirmwareUpdateWizardWindow
            {
                Owner = Window.GetWindow(mainWindow),
                DataContext = this,
            };

            void OpenedSignalHandler(object _, RoutedEventArgs __) => ApplicationEvents.Instance.BlurSmartControlWindowRequest.Raise(true);
            void ClosedSignalHandler(object _, EventArgs __) => ApplicationEvents.Instance.BlurSmartControlWindowRequest.Raise(false);

            this._window.Loaded += OpenedSignalHandler;
            this._window.Closed += ClosedSignalHandler;

            this._window.ShowDialog();
        }

        /// <summary>
        /// Does nothing while Close is disabled, so OK or Cancel bindings cannot close the window
        /// during a locked step.
        /// </summary>
        private void CloseWindow()
        {
            if (!this.IsCloseButtonEnabled)
            {
                return;
            }

            this._window?.Close();
            this._window = null;
        }


        /// <summary>
        /// Next starts enabled only if a path is already held. TryFindFirmwarePackage then runs,
        /// and if a default package file exists it replaces that path and enables Next.
        /// </summary>
        protected virtual void ShowLandingPage()
        {
            this.ChangePage<LandingPage>();

            var isReadyToExtractFirmware = !string.IsNullOrEmpty(this.FirmwarePackageFilepath);

            this.SetButtonControlsToCancelPreviousNext(
                isCancelEnabled: true,
                isPreviousStepEnabled: false,
                isNextStepEnabled: isReadyToExtractFirmware);

            this.TryFindFirmwarePackage();
        }

        /// <summary>
        /// All buttons are disabled while the package opens on the thread pool. Any exception from
        /// opening it sends the wizard to onError.
        /// </summary>
        protected virtual void ShowExtractingFirmwarePackagePage(TStep onSuccess, TStep onError)
        {
            this.ChangePage<ExtractingFirmwarePackagePage>();

            this.SetButtonControlsToCancelPreviousNext(
                isCancelEnabled: false,
                isPreviousStepEnabled: false,
                isNextStepEnabled: false);
            
            Task.Run(() =>
            {
                try
                {
                    this.FirmwareUpdater.OpenFirmwarePackageFile(this.FirmwarePackageFilepath);
                    this.Goto(onSuccess);
                }
                catch
                {
                    this.Goto(onError);
                }
            });
        }

        protected virtual void ShowReadyForUpdatePage()
        {
            this.ChangePage<DeviceReadyForUpdatePage>();

            this.SetButtonControlsToCancelPreviousNext(
                isCancelEnabled: true,
                isPreviousStepEnabled: true,
                isNextStepEnabled: true);
        }

        /// <summary>
        /// Cancel stays enabled here so the user can abandon the wait. The cancel handler then
        /// tries to send a bootloader-mode device back to its application.
        /// </summary>
        protected virtual void ShowWaitingForBootloaderPage(TStep onSuccess, TStep onError)
        {
            this.ChangePage<WaitingForBootloaderPage>();

            this.SetButtonControlsToCancelPreviousNext(
                isCancelEnabled: true,
                isPreviousStepEnabled: false,
                isNextStepEnabled: false);

            // Asks the device to reboot into its bootloader, then polls every 5 s and gives up
            // after 30 s, i.e. about six checks before onError.
            Task.Run(() =>
            {
                this.FirmwareUpdater.RebootToBootloader();
                this.Await(
                    this.IsDeviceBootloaderOnline,
                    TimeSpan.FromSeconds(5),
                    TimeSpan.FromSeconds(30),
                    onSuccess: () => this.Goto(onSuccess),
                    onTimeout: () => this.Goto(onError));
            });
        }

        /// <summary>
        /// Nothing can be cancelled or closed during transmission. Any exception goes to onError,
        /// which the generic subclass maps to GenericError.
        /// </summary>
        protected virtual void ShowTransmitFirmwarePage(TStep onSuccess, TStep onError)
        {
            this.ChangePage<TransmittingFirmwarePage>();

            this.SetButtonControlsToCancelPreviousNext(
                isCancelEnabled: false,
                isPreviousStepEnabled: false,
                isNextStepEnabled: false);

            Task.Run(() =>
            {
                try
                {
                    this.FirmwareUpdater.TransmitFirmware();
                    this.Goto(onSuccess);
                }
                catch
                {
                    this.Goto(onError);
                }
            });
        }

        /// <summary>
        /// An exception from RebootToApplication is ignored, and the wizard polls for the
        /// application regardless.
        /// </summary>
        protected virtual void ShowRebootDeviceToApplicationPage(TStep onSuccess, TStep onError)
        {
            this.ChangePage<RebootingDevicePage>();

            this.SetButtonControlsToCancelPreviousNext(
                isCancelEnabled: false,
                isPreviousStepEnabled: false,
                isNextStepEnabled: false);

            Task.Run(() =>
            {
                try
                {
                    this.FirmwareUpdater.RebootToApplication();
                }
                catch
                {
                    // Ignoring it! The device might be already rebooting
                }

                // Polls every 500 ms for up to 15 s, which is about 30 checks before onError.
                this.Await(
                    this.IsDeviceApplicationOnline,
                    TimeSpan.FromMilliseconds(500),
                    TimeSpan.FromSeconds(15),
                    onSuccess: () => this.Goto(onSuccess),
                    onTimeout: () => this.Goto(onError));
            });
        }

        /// <summary>
        /// Terminal pages show only the OK row, with OK closing the window. The same pattern
        /// repeats in the four error pages below.
        /// </summary>
        protected virtual void ShowDonePage()
        {
            this.ChangePage<DonePage>();
            this.SetButtonControlsToOk(null);
        }

        protected virtual void ShowDeviceBootloaderDetectionTimedOutPage()
        {
            this.ChangePage<DeviceBootloaderDetectionTimedOutPage>();
            this.SetButtonControlsToOk(null);
        }

        protected virtual void ShowDeviceApplicationDetectionTimedOutPage()
        {
            this.ChangePage<DeviceApplicationDetectionTimedOutPage>();
            this.SetButtonControlsToOk(null);
        }

        protected virtual void ShowStepFailedToExtractFirmwarePackagePage()
        {
            this.ChangePage<FailedToExtractFirmwarePackagePage>();
            this.SetButtonControlsToOk(null);
        }
        
        protected virtual void ShowGenericErrorPage()
        {
            this.ChangePage<GenericErrorPage>();
            this.SetButtonControlsToOk(null);
        }

        /// <summary>
        /// The device observer callback stores the value through the property setter, which also
        /// refreshes the comparison properties.
        /// </summary>
        private void HandleFirmwareVersionChanged(in Version value) => this.CurrentDeviceFirmwareVersion = value;

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
            this.PropertyChanged?.Invoke(this, new(propertyName));

        /// <summary>
        /// Uses object.Equals, so assigning an equal value raises no notification. For reference
        /// types this depends on how that type defines Equals.
        /// </summary>
        protected void SetField<TV>(ref TV field, TV value, [CallerMemberName] string? propertyName = null)
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            this.OnPropertyChanged(propertyName);
        }
    }
    
    /// <summary>
    /// A linear flow. Landing, extraction, ready, bootloader wait, transmit and reboot lead to
    /// Done, and each busy step has one fixed error page.
    /// </summary>
    public class GenericFirmwareUpdateWindowViewModel : FirmwareUpdateWindowViewModelBase<EFirmwareUpdateStep>
    {
        public GenericFirmwareUpdateWindowViewModel(IEvremexDevice device, FirmwareUpdaterBase firmwareUpdater)
            : base(device, firmwareUpdater, $"{device.DeviceSpec.Name} - Firmware Update Wizard") { }

        protected override void OnStepChanged()
        {
            // The success chain runs ExtractFirmwarePackage to ReadyForUpdate by itself. Next then
            // leads to WaitForBootloader, which chains to TransmitFirmware, then RebootDevice,
            // then Done.
            switch(this.CurrentStep)
            {
                case EFirmwareUpdateStep.Landing:
                    this.ShowLandingPage();
                    break;

                case EFirmwareUpdateStep.ExtractFirmwarePackage:
                    this.ShowExtractingFirmwarePackagePage(EFirmwareUpdateStep.ReadyForUpdate, EFirmwareUpdateStep.FailedToExtractPackage);
                    break;

                case EFirmwareUpdateStep.ReadyForUpdate:
                    this.ShowReadyForUpdatePage();
                    break;

                case EFirmwareUpdateStep.WaitForBootloader:
                    this.ShowWaitingForBootloaderPage(EFirmwareUpdateStep.TransmitFirmware, EFirmwareUpdateStep.DeviceBootloaderDetectionTimedOut);
                    break;

                case EFirmwareUpdateStep.TransmitFirmware:
                    this.ShowTransmitFirmwarePage(EFirmwareUpdateStep.RebootDevice, EFirmwareUpdateStep.GenericError);
                    break;

                case EFirmwareUpdateStep.RebootDevice:
                    this.ShowRebootDeviceToApplicationPage(EFirmwareUpdateStep.Done, EFirmwareUpdateStep.DeviceApplicationDetectionTimedOut);
                    break;

                case EFirmwareUpdateStep.Done:
                    this.ShowDonePage();
                    break;

                case EFirmwareUpdateStep.DeviceApplicationDetectionTimedOut:
                    this.ShowDeviceApplicationDetectionTimedOutPage();
                    break;

                case EFirmwareUpdateStep.DeviceBootloaderDetectionTimedOut:
                    this.ShowDeviceBootloaderDetectionTimedOutPage();
                    break;

                case EFirmwareUpdateStep.FailedToExtractPackage:
                    this.ShowStepFailedToExtractFirmwarePackagePage();
                    break;

                case EFirmwareUpdateStep.GenericError:
                // Any value without its own case, such as a cast number outside the enum, shows
                // the generic error page.
                default:
                    this.ShowGenericErrorPage();
                    break;
            }
        }

        /// <summary>
        /// Opening the window always starts at Landing, whatever step an earlier session reached.
        /// </summary>
        protected override void OnOpened() => this.Goto(EFirmwareUpdateStep.Landing);

        /// <summary>
        /// Adds 1 to the underlying value. For example, ReadyForUpdate (2) + 1 gives
        /// WaitForBootloader (3), which starts the reboot into the bootloader.
        /// </summary>
        protected override void OnNextStepButtonPressed() => this.Goto(this.CurrentStep + 1);

        /// <summary>
        /// Only these three steps go back, and all of them return to Landing. From any other step,
        /// Previous does nothing.
        /// </summary>
        protected override void OnPreviousStepButtonPressed()
        {
            switch (this.CurrentStep)
            {
                case EFirmwareUpdateStep.ReadyForUpdate:
                case EFirmwareUpdateStep.ExtractFirmwarePackage:
                case EFirmwareUpdateStep.WaitForBootloader:
                    this.Goto(EFirmwareUpdateStep.Landing);
                    break;

            }
        }
    }
}
