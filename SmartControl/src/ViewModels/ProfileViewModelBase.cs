/*
 * Base for per-device profile pages. It holds the device and the shared profile controller, and
 * exposes commands that save, restore or reset through them or raise application events. Button
 * states and the active profile name are computed on each read from comparisons in the controller.
 * A 100 ms timer, running only while the page is loaded, re-raises their change notifications so
 * the view picks up changes on the device or in the database.
 */
using System.Windows.Input;
using System.Timers;
using LibEvremex.Database;
using LibEvremex.Interface;
using SmartControl.Profile.Models;
using SmartControl.ViewModels.Framework;

namespace SmartControl.ViewModels
{
    public abstract class ProfileViewModelBase : WarningDialogWindowLayerViewModel
    {
        /// <summary>
        /// Each tick re-queries the controller for every derived property the view reads, so this
        /// bounds how quickly button states follow changes.
        /// </summary>
        protected const int PROFILE_CHANGED_POLLING_INTERVAL_MS = 100;
        protected readonly IProfileDevice _deviceController;
        protected readonly SmartControlProfileController _smartControlProfileController;
        protected readonly Timer _profilePollingTimer;
        private bool _isPageLoaded;

        public ProfileViewModelBase(
            IProfileDevice deviceController,
            SmartControlProfileController smartControlProfileController)
        {
            _deviceController = deviceController;
            _smartControlProfileController = smartControlProfileController;

            // A System.Timers.Timer starts disabled; IsPageLoaded switches it on and off.
            _profilePollingTimer = new Timer { Interval = PROFILE_CHANGED_POLLING_INTERVAL_MS };
            _profilePollingTimer.Elapsed += OnProfilePollingTimerElapsed;
        }

        public bool IsDebugEnabled
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Each read returns a new DelegateCommand wrapping the same method.
        /// </summary>
        public ICommand SaveProfileCommand
        {
            get
            {
                return new DelegateCommand(SaveProfile);
            }
        }

        public ICommand SaveProfileAsCommand
        {
            get
            {
                return new DelegateCommand(SaveProfileAs);
            }
        }
        public ICommand SaveProfileToCommand
        {
            get
            {
                return new DelegateCommand(SaveProfileTo);
            }
        }

        public ICommand RestoreProfileCommand
        {
            get
            {
                return new DelegateCommand(RestoreProfile);
            }
        }

        public ICommand ResetToDefaultCommand
        {
            get
            {
                return new DelegateCommand(ResetDeviceToDefaultSettings);
            }
        }

        public string ActiveProfileName
        {
            get
            {
                // The name is null when the controller finds no profile matching the device.
                Profile.Entities.SmartControlProfileEntity foundProfile = 
                    _smartControlProfileController.FindSmartControlProfileOnDeviceOrNull(_deviceController);

                return foundProfile?.Name;
            }
        }

        /// <summary>
        /// Virtual, so an override also changes restore, the asterisk and save-to, which all read
        /// this property.
        /// </summary>
        public virtual bool IsSaveButtonEnabled => _smartControlProfileController.ProfileOnDeviceIsDifferentFromDatabaseProfile(_deviceController);

        public bool IsSaveAsButtonVisible => _smartControlProfileController.ProfileOnDeviceIsUnknown(_deviceController);

        /// <summary>
        /// Shown when the device's profile is unknown or differs from its database profile.
        /// </summary>
        public bool IsSaveToButtonVisible => IsSaveAsButtonVisible || IsSaveButtonEnabled;

        public bool IsRestoreButtonEnabled => IsSaveButtonEnabled;

        public bool IsAsteriskBehindProfileNameVisible => IsSaveButtonEnabled;

        public bool IsPageLoaded
        {
            get => _isPageLoaded;
            set
            {
                _isPageLoaded = value;
                if (_isPageLoaded)
                {
                    _profilePollingTimer.Enabled = true;
                    // Refreshes at once instead of waiting for the first tick; the handler ignores
                    // its arguments, so the dummy source and null args are enough. Subclass load
                    // logic runs after this refresh.
                    OnProfilePollingTimerElapsed(new object(), null);
                    OnPageLoaded();
                }
                else
                {
                    // Polling stops while the page is not shown.
                    _profilePollingTimer.Enabled = false;
                    OnPageUnloaded();
                }
            }
        }

        protected virtual void ResetDeviceToDefaultSettings()
        {
            _deviceController.ResetToDefaultSettings();
        }

        protected virtual void RestoreProfile()
        {
            _smartControlProfileController.RestoreProfile(_deviceController);
        }

        private void SaveProfile()
        {
            _smartControlProfileController.SaveChangesToActiveProfile(_deviceController);
        }

        private void SaveProfileAs()
        {
            ApplicationEvents.Instance.SaveProfileAsRequest.Raise();
        }

        private void SaveProfileTo()
        {
            // Unlike Save As, the device is passed so the subscriber knows which device's profile
            // to write.
            ApplicationEvents.Instance.SaveProfileToRequest.Raise(_deviceController);
        }

        protected void OnProfilePollingTimerElapsed(object source, ElapsedEventArgs e)
        {
            RaisePropertyChangedEvent(nameof(IsSaveButtonEnabled));
            RaisePropertyChangedEvent(nameof(IsSaveAsButtonVisible));
            RaisePropertyChangedEvent(nameof(IsSaveToButtonVisible));
            RaisePropertyChangedEvent(nameof(IsRestoreButtonEnabled));
            RaisePropertyChangedEvent(nameof(ActiveProfileName));
            RaisePropertyChangedEvent(nameof(IsAsteriskBehindProfileNameVisible));
        }

        protected virtual void OnPageLoaded()
        {
        }

        protected virtual void OnPageUnloaded()
        {
        }
    }
}
