/*
 * Switches the sim devices to a stored profile while a mapped button is held, then restores the
 * earlier settings after the button is released. HandleButtonStateChange builds a dot-separated
 * input definition from the device and button. Under a static lock it sends presses to
 * HandleButtonPress and releases to HandleButtonRelease. A press looks up the mapped profile Guid,
 * records it as the current momentary profile, snapshots device state when allowed, loads the
 * profile and writes it in parallel to each listed device that reports itself normally available.
 * A release starts a timer that clears the current profile and applies the snapshot, while the
 * last write time throttles presses and decides when a new snapshot may be taken.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Timers;
using LibEvremex;
using LibEvremex.Database;
using LibEvremex.Database.Model;


namespace SmartControlLive.Model.MomentaryProfiles
{
    public class MomentaryProfileActivator
    {
        /// <summary>
        /// After a first activation, the snapshot is retaken only when more than 2500 ms have
        /// passed since the last device write; inside that window the earlier snapshot is kept.
        /// </summary>
        private const long MIN_DELAY_BETWEEN_WRITE_AND_SNAPSHOT_MS = 2500;
        /// <summary>
        /// Presses arriving within 50 ms of the last write return Unhandled, and releases wait out
        /// the rest of this interval before restoring.
        /// </summary>
        private const long WRITE_INTERVAL_MS = 50;
        /// <summary>
        /// These three ids are compared as decimal strings against the vendor and product parts of
        /// the input definition, to choose which MagShift settings get copied into the loaded
        /// profile.
        /// </summary>
        private const ushort USB_VENDOR_ID = 12471;
        private const ushort SIM_MAGSHIFT_PRODUCT_ID = 4101;
        private const ushort SIM_MAGSHIFT_MINI_PRODUCT_ID = 4102;
        /// <summary>
        /// Both locks are static, so they are shared by every activator instance, not only this
        /// one.
        /// </summary>
        private static readonly object _profileActivationLock = new object();
        /// <summary>
        /// Serialises HandleButtonStateChange calls; the release timer runs outside this lock and
        /// takes only the activation lock.
        /// </summary>
        private static readonly object _inputProcessingLock = new object();
        /// <summary>
        /// Keys are strings built by CreateInputDefinition, and MapInputToProfile uses Add, so
        /// mapping the same definition twice throws.
        /// </summary>
        private readonly Dictionary<string, Guid> _inputDefinitionToProfileIdMapping = new Dictionary<string, Guid>();
        private readonly MomentaryProfileActivatorInstrumentation _instrumentation = new MomentaryProfileActivatorInstrumentation();
        private readonly SimController _simController;
        /// <summary>
        /// MinValue lets the first press pass the write-interval check, and it clamps the first
        /// release delay to its 1 ms floor.
        /// </summary>
        private DateTime _lastWriteToDevices = DateTime.MinValue;
        /// <summary>
        /// Set on each press when a momentary profile is already active, so that press keeps the
        /// existing snapshot instead of capturing the other momentary profile's settings.
        /// </summary>
        private bool _overridesOtherMomentaryProfile = false;
        /// <summary>
        /// Device state captured before a momentary profile is applied; restoring does not clear
        /// it, so later activations may reuse it.
        /// </summary>
        private ProfileSnapshot _profileSnapshot;
        /// <summary>
        /// Non-null while a momentary profile is active; the release timer sets it back to null.
        /// </summary>
        private MomentaryProfile _momentaryProfile;

        public MomentaryProfileActivator( SimController simController )
        {
            _simController = simController;
        }

        /// <summary>
        /// Only the mappings are dropped; a profile that is already active stays active until its
        /// button is released.
        /// </summary>
        public void ClearInputMappings()
        {
            _inputDefinitionToProfileIdMapping.Clear();
        }

        public void MapInputToProfile( string definition, Guid profileId )
        {
            _inputDefinitionToProfileIdMapping.Add( definition, profileId );
        }

        /// <summary>
        /// Example: "D1", "V", "P", "Button 3" gives "D1.V.P.Button 3"; ActivateMomentaryProfile
        /// reads the fields by position after splitting on '.', so the parts are expected to
        /// contain no dots.
        /// </summary>
        public static string CreateInputDefinition( string deviceId, string vendorId, string productId, string buttonName )
        {
            return deviceId + "." + vendorId + "." + productId + "." + buttonName;
        }

        public static string CreateInputDefinition( InputDevice device, ButtonShortcut button )
        {
            return CreateInputDefinition( device.DeviceId, device.VendorId, device.ProductId, button.FirstKey );
        }

        /// <summary>
        /// IsFirstKeyUp is compared with ButtonState.Down: Down counts as a press, and any other
        /// value counts as a release.
        /// </summary>
        public EHandlingResult HandleButtonStateChange( InputDevice device, ButtonShortcut button )
        {
            string buttonDefinition = CreateInputDefinition( device, button );

            // The whole press or release decision runs under the static input lock, so two button
            // events never interleave their checks of the shared fields.
            lock ( _inputProcessingLock )
            {
                return button.IsFirstKeyUp == ButtonState.Down
                    ? HandleButtonPress( buttonDefinition )
                    : HandleButtonRelease( buttonDefinition );
            }
        }

        /// <summary>
        /// Returns Unhandled when the input has no mapping or arrives too soon after a write, which
        /// leaves the event to the device; otherwise it activates the mapped profile and returns
        /// Handled.
        /// </summary>
        private EHandlingResult HandleButtonPress( string inputDefinition )
        {
            // Map input to profile Id.
            if ( !_inputDefinitionToProfileIdMapping.ContainsKey( inputDefinition ) )
            {
                _instrumentation.NoMomentaryProfileActivationBindingForInputDefinition( inputDefinition );
                // The input device is not mapped to a certain momentary profile. The device will handle this input.
                return EHandlingResult.Unhandled;
            }

            // Example: last write at t=0 and a press at t=30 ms gives 30 < 50, so the press is
            // dropped rather than queued.
            if ( MillisecondsSince( _lastWriteToDevices ) < WRITE_INTERVAL_MS )
            {
                _instrumentation.TooManyConsecutiveWriteAttempts( WRITE_INTERVAL_MS );
                return EHandlingResult.Unhandled;
            }

            // A press while another momentary profile is active replaces it, and the flag set here
            // makes ActivateMomentaryProfile keep the snapshot of the earlier settings.
            lock ( _profileActivationLock )
            {
                // Overrides are performed in the ActivateMomentaryProfile method.
                _overridesOtherMomentaryProfile = _momentaryProfile != null;
                Guid profileId = _inputDefinitionToProfileIdMapping[inputDefinition];

                _momentaryProfile = new MomentaryProfile
                {
                    InputDefinition = inputDefinition,
                    ProfileId = profileId
                };

                SelectAndActivateProfile();
            }

            return EHandlingResult.Handled;
        }

        /// <summary>
        /// A restore is scheduled only for a release of the same input that activated the current
        /// profile; any other release returns Unhandled.
        /// </summary>
        private EHandlingResult HandleButtonRelease( string inputDefinition )
        {
            if ( _momentaryProfile == null )
            {
                _instrumentation.InputReleasedButNoMomentaryProfileActivated( inputDefinition );
                return EHandlingResult.Unhandled;
            }

            if ( _momentaryProfile.InputDefinition != inputDefinition )
            {
                _instrumentation.ReleasedInputDefinitionDoesNotMatchActiveBinding( inputDefinition );
                return EHandlingResult.Unhandled;
            }

            // Example: last write 20 ms ago gives a 30 ms delay, while 80 ms ago gives -30,
            // clamped to 1 ms because Timer rejects intervals of zero or less; Handled is returned
            // before the restore happens.
            long delayBeforeResettingProfileMs = WRITE_INTERVAL_MS - MillisecondsSince( _lastWriteToDevices );
            var minimumActivationDurationTimer = new Timer( Math.Max( 1, delayBeforeResettingProfileMs ) )
            {
                AutoReset = false
            };

            // Elapsed fires on a thread-pool thread outside the input lock, so it takes the
            // activation lock before clearing the profile and restoring; the one-shot timer then
            // disposes itself.
            minimumActivationDurationTimer.Elapsed += ( _, __ ) =>
            {
                lock ( _profileActivationLock )
                {
                    _momentaryProfile = null; // I.e. de-activate the profile by clearing the input definition that triggered it.
                    SelectAndActivateProfile();
                }

                minimumActivationDurationTimer.Dispose();
            };

            minimumActivationDurationTimer.Start();

            return EHandlingResult.Handled;
        }

        /// <summary>
        /// A non-null momentary profile is loaded onto the devices, and null means the snapshot is
        /// restored.
        /// </summary>
        private void SelectAndActivateProfile()
        {
            if ( _momentaryProfile != null )
            {
                _instrumentation.ActivatingMomentaryProfile( _momentaryProfile.ProfileId );
                ActivateMomentaryProfile();
            }
            else
            {
                _instrumentation.RestoringSnapshottedProfiles();
                RestorePreviousSettings();
            }
        }

        /// <summary>
        /// The snapshot is taken before the momentary profile is loaded, so it records the device
        /// state from before that profile.
        /// </summary>
        private void ActivateMomentaryProfile()
        {
            // Guid.Empty counts as no profile, and nothing is loaded or written.
            if ( _momentaryProfile == null || _momentaryProfile.ProfileId.Equals( Guid.Empty ) )
            {
                _instrumentation.NoValidMomentaryProfileSelected();
                return;
            }

            // Take snapshot of current state of devices.
            bool snapshotInexistant = _profileSnapshot == null;
            bool delayBetweenWriteAndSnapshotIsLongEnough = MillisecondsSince( _lastWriteToDevices ) > MIN_DELAY_BETWEEN_WRITE_AND_SNAPSHOT_MS;

            // Example: on the first press there is no snapshot, so one is taken; a press 3 s after
            // a restore with no other profile active retakes it, but a press 1 s after a write, or
            // one overriding an active profile, keeps the old snapshot.
            if ( snapshotInexistant || ( delayBetweenWriteAndSnapshotIsLongEnough && !_overridesOtherMomentaryProfile ) )
            {
                _profileSnapshot = ProfileSnapshot.Take( _simController );
            }

            // Set loaded profiles.
            _simController.SimProfileController.LoadProfileFromDatabaseToLoadedProfile( _momentaryProfile.ProfileId );

            // If momentary profile is in the form {ControllerId}.{VendorId}.{ProductId}.{InputButtonName}, then make sure that
            // the input configurations of that button from the snapshotted profiles are applied, so that the button always works
            // to restore the snapshotted profiles.
            string[] profileInfo = _momentaryProfile.InputDefinition.Split( '.' );
            // Index 0 holds the device id and is unused here; a definition with fewer than four
            // parts makes this indexing throw.
            string vendorId = profileInfo[1]; // Second parameter.
            string productId = profileInfo[2]; // Third parameter.
            string buttonName = profileInfo[3]; // Fourth parameter.

            // For a MagShift or MagShift Mini input, each lever or button setting in ActiveProfile
            // bound to this button number is copied into LoadedProfile before the write; other
            // vendor or product ids skip this step.
            if ( vendorId == USB_VENDOR_ID.ToString() )
            {
                if ( productId == SIM_MAGSHIFT_PRODUCT_ID.ToString() )
                {
                    LibEvremex.Sim_MagShift.SimMagShiftProfile momentaryMagShiftProfile = _simController.SimProfileController.ActiveProfile.SimMagShift;
                    LibEvremex.Sim_MagShift.SimMagShiftProfile loadedMagShiftProfile = _simController.SimProfileController.LoadedProfile.SimMagShift;

                    if ( IsButtonInSettings( momentaryMagShiftProfile.InputLeverPull, buttonName ) )
                    {
                        loadedMagShiftProfile.InputLeverPull = momentaryMagShiftProfile.InputLeverPull;
                    }
                    if ( IsButtonInSettings( momentaryMagShiftProfile.InputLeverPush, buttonName ) )
                    {
                        loadedMagShiftProfile.InputLeverPush = momentaryMagShiftProfile.InputLeverPush;
                    }
                    if ( IsButtonInSettings( momentaryMagShiftProfile.InputLeftButton, buttonName ) )
                    {
                        loadedMagShiftProfile.InputLeftButton = momentaryMagShiftProfile.InputLeftButton;
                    }
                    if ( IsButtonInSettings( momentaryMagShiftProfile.InputMiddleButton, buttonName ) )
                    {
                        loadedMagShiftProfile.InputMiddleButton = momentaryMagShiftProfile.InputMiddleButton;
                    }
                    if ( IsButtonInSettings( momentaryMagShiftProfile.InputRightButton, buttonName ) )
                    {
                        loadedMagShiftProfile.InputRightButton = momentaryMagShiftProfile.InputRightButton;
                    }
                }
                else if ( productId == SIM_MAGSHIFT_MINI_PRODUCT_ID.ToString() )
                {
                    LibEvremex.Sim_MagShift_Mini.SimMagShiftMiniProfile momentaryMagShiftMiniProfile = _simController.SimProfileController.ActiveProfile.SimMagShiftMini;
                    LibEvremex.Sim_MagShift_Mini.SimMagShiftMiniProfile loadedMagShiftMiniProfile = _simController.SimProfileController.LoadedProfile.SimMagShiftMini;

                    if ( IsButtonInSettings( momentaryMagShiftMiniProfile.InputLeverPull, buttonName ) )
                    {
                        loadedMagShiftMiniProfile.InputLeverPull = momentaryMagShiftMiniProfile.InputLeverPull;
                    }
                    if ( IsButtonInSettings( momentaryMagShiftMiniProfile.InputLeverPush, buttonName ) )
                    {
                        loadedMagShiftMiniProfile.InputLeverPush = momentaryMagShiftMiniProfile.InputLeverPush;
                    }
                }
            }

            // Don't move on (i.e. don't allow new profile loads) until the previously triggered profile load has been completed.
            Task.WaitAll( new[]
            {
                Task.Run( () =>
                {
                    // Each device write runs in its own task, and WaitAll blocks until all six
                    // finish; a device not normally available is skipped, and an exception in any
                    // task surfaces as an AggregateException from WaitAll.
                    if ( _simController.SimMagShift.IsNormallyAvailable )
                    {
                        _simController.SimMagShift.SetLoadedProfile();
                    }
                } ),

                Task.Run( () =>
                {
                    if ( _simController.SimPedalsSprint.IsNormallyAvailable )
                    {
                        _simController.SimPedalsSprint.SetLoadedProfile();
                    }
                } ),

                Task.Run( () =>
                {
                    if ( _simController.SimPedalsUltimate.IsNormallyAvailable )
                    {
                        _simController.SimPedalsUltimate.SetLoadedProfile();
                    }
                } ),

                Task.Run(() =>
                {
                    if ( _simController.SimPedalsRacecenter.IsNormallyAvailable )
                    {
                        _simController.SimPedalsRacecenter.SetLoadedProfile();
                    }
                } ),
                Task.Run( () =>
                {
                    if ( _simController.SimHandbrakeV2.IsNormallyAvailable )
                    {
                        _simController.SimHandbrakeV2.SetLoadedProfile();
                    }
                } ),

                Task.Run( () =>
                {
                    if ( _simController.SimMagShiftMini.IsNormallyAvailable )
                    {
                        _simController.SimMagShiftMini.SetLoadedProfile();
                    }
                } )
            } );

            // The time is recorded only after every write completes, so the 50 ms throttle and the
            // 2500 ms snapshot gate count from the end of the write.
            _lastWriteToDevices = DateTime.Now;

            string profileName = DatabaseAccess.GetSmartControlProfileNameFromId( _momentaryProfile.ProfileId );
            SystemEvents.GetInstance.SendNotification.Raise( $"Momentary profile {profileName} set." );
        }

        /// <summary>
        /// Without a snapshot nothing is written, and _lastWriteToDevices stays unchanged.
        /// </summary>
        private void RestorePreviousSettings()
        {
            if ( _profileSnapshot == null )
            {
                _instrumentation.AttemptedToRestoreWithoutValidSnapshot();
                return;
            }

            // The snapshot is applied but kept, so a later activation can reuse it instead of
            // taking a new one.
            _profileSnapshot.Apply( _simController );
            _lastWriteToDevices = DateTime.Now;
            SystemEvents.GetInstance.SendNotification.Raise( "Profile restored." );
        }

        /// <summary>
        /// Uses local time, and the cast truncates: a write 120.7 ms ago yields 120.
        /// </summary>
        private static long MillisecondsSince( DateTime moment )
        {
            return ( long )( DateTime.Now - moment ).TotalMilliseconds;
        }

        /// <summary>
        /// Example: "Button 7" becomes "7" and parses to 7, while a name with no number or a value
        /// above 255 fails TryParse and returns false.
        /// </summary>
        private static bool IsButtonInSettings( LibEvremex.Sim_MagShift_Shared.Settings settings, string button )
        {
            button = button.Replace( "Button" , string.Empty ).Trim();

            if ( !byte.TryParse( button , out byte buttonValue ) )
            {
                return false;
            }

            // Input configuration of type other than Gamepad (a button) are not supported in this functionality.
            return InputConfigurationContainsButton( settings.PrimaryInputConfiguration, buttonValue ) ||
                   InputConfigurationContainsButton( settings.SecondaryInputConfiguration, buttonValue );
        }

        private static bool InputConfigurationContainsButton(
            LibEvremex.Sim_MagShift_Shared.InputConfiguration configuration,
            byte buttonValue )
        {
            // Only Gamepad (button) inputs whose value equals the button number match.
            return configuration.InputDeviceType == LibEvremex.Sim_MagShift_Shared.Enum.EInputDeviceType.Gamepad
                && configuration.InputDeviceValue == buttonValue;
        }
    }
}
