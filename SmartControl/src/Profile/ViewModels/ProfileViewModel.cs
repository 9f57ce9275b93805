/*
 * Drives the profile tab. It tracks whether the settings on seven of its device controllers differ
 * from the stored profiles, which controls the Save button, the per-device active-profile list and
 * the shutdown prompts. A DAL DatabaseChanged event or an ActiveProfile.ProfileChanged event
 * triggers ReEvaluateProperties; a device status change refreshes only the device list. The view
 * model also owns the My Profiles, Save-as and Save-to dialog models. Their save events and the
 * application-wide save requests lead to SaveProfileAs and SaveProfileTo, which write through the
 * DAL and then activate the saved profile via SmartControlProfileController.
 */
using LibEvremex;
using LibEvremex.Database;
using LibEvremex.Enum;
using LibEvremex.Interface;
using LibEvremex.Sim_DisplayDash;
using LibEvremex.Sim_Handbrake_V2;
using LibEvremex.Sim_MagShift;
using LibEvremex.Sim_MagShift_Mini;
using LibEvremex.Sim_Pedals_Racecenter;
using LibEvremex.Sim_Pedals_Sprint;
using LibEvremex.Sim_Pedals_Ultimate;
using LibEvremex.Sim_Wheel_One;
using NLog;
using SmartControl.Profile.Models;
using SmartControl.Profile.ViewModels.Controls;
using SmartControl.ViewModels.Framework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DAL = SmartControl.Profile.Models.DAL;

namespace SmartControl.Profile.ViewModels
{
  public class ProfileViewModel : INotifyPropertyChanged
  {
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

    private readonly DAL _dal;
    private readonly MyProfilesWindowViewModel _myProfilesWindowViewModel;
    private readonly SaveProfileAsWindowViewModel _saveProfileAsWindowViewModel;
    private readonly SaveProfileToWindowViewModel _saveProfileToWindowViewModel;
    private readonly SimHandbrakeV2Controller _simHandbrakeV2Controller;
    private readonly SimMagShiftController _simMagShiftController;
    private readonly SimMagShiftMiniController _simMagShiftMiniController;
    private readonly SimPedalsRacecenterController _simPedalsRacecenterController;
    private readonly SimPedalsSprintController _simPedalsSprintController;
    private readonly SimPedalsUltimateController _simPedalsUltimateController;
    private readonly SimProfileController _simProfileController;
    private readonly SimWheelOneDongleController _simWheelOneDongleController;
    private readonly SimDisplayDashController _simDisplayDashController;

    private readonly SmartControlProfileController _smartControlProfileController;

    /// <summary>
    /// Backing field for IsSaveButtonEnabled. The setter raises a notification only when the value
    /// actually changes.
    /// </summary>
    private bool _isSaveButtonEnabled;

    public ProfileViewModel(SimController simController, SmartControlProfileController smartControlProfileController)
    {
      this._smartControlProfileController = smartControlProfileController;

      this._simPedalsSprintController = simController.SimPedalsSprint;
      this._simPedalsUltimateController = simController.SimPedalsUltimate;
      this._simPedalsRacecenterController = simController.SimPedalsRacecenter;
      this._simHandbrakeV2Controller = simController.SimHandbrakeV2;
      this._simMagShiftController = simController.SimMagShift;
      this._simMagShiftMiniController = simController.SimMagShiftMini;
      this._simWheelOneDongleController = simController.SimWheelOneDongle;
      this._simDisplayDashController = simController.SimDisplayDash;

      this._dal = DAL.Instance;
      // The lambda discards the event's lack of arguments and reuses the same re-evaluation path
      // that ProfileChanged uses.
      this._dal.DatabaseChanged += () => { this.ReEvaluateProperties(); };

      // A status change refreshes only ActiveDeviceProfileViewModels, not the Save button.
      this._simPedalsSprintController.DeviceStatusChanged.Subscribe(this.DeviceStatusChangedHandler);
      this._simPedalsUltimateController.DeviceStatusChanged.Subscribe(this.DeviceStatusChangedHandler);
      this._simPedalsRacecenterController.DeviceStatusChanged.Subscribe(this.DeviceStatusChangedHandler);
      this._simHandbrakeV2Controller.DeviceStatusChanged.Subscribe(this.DeviceStatusChangedHandler);
      this._simMagShiftController.DeviceStatusChanged.Subscribe(this.DeviceStatusChangedHandler);
      this._simMagShiftMiniController.DeviceStatusChanged.Subscribe(this.DeviceStatusChangedHandler);
      this._simWheelOneDongleController.DeviceStatusChanged.Subscribe(this.DeviceStatusChangedHandler);

      // Created here so that MyProfilesCommand can expose its ShowWindowCommand.
      this._myProfilesWindowViewModel = new MyProfilesWindowViewModel(simController, this._smartControlProfileController);

      this._saveProfileAsWindowViewModel = new SaveProfileAsWindowViewModel();
      // Clicking Save in either dialog calls back into this class, which does the database work.
      this._saveProfileAsWindowViewModel.SaveButtonClicked += this.SaveProfileAs;

      this._saveProfileToWindowViewModel = new SaveProfileToWindowViewModel();
      this._saveProfileToWindowViewModel.SaveButtonClicked += this.SaveProfileTo;

      // The Save button starts disabled and is recomputed on the next ReEvaluateProperties.
      this.IsSaveButtonEnabled = false;

      this._simProfileController = simController.SimProfileController;
      // The parameter of ReEvaluateProperties lets it be passed directly as the ProfileChanged
      // subscriber.
      this._simProfileController.ActiveProfile.ProfileChanged.Subscribe(this.ReEvaluateProperties);

      // An application-wide Save-as request opens the same dialog that SaveProfileAsCommand opens.
      ApplicationEvents.Instance.SaveProfileAsRequest.Subscribe(() => this._saveProfileAsWindowViewModel.ShowWindowCommand.Execute(null));
      // A Save-to request carries the device controller the profile should be saved from.
      ApplicationEvents.Instance.SaveProfileToRequest.Subscribe(this.InvokeSaveProfileToForController);
    }

    /// <summary>
    /// True as soon as any device differs from its stored profile; || stops at the first true. The
    /// wheel is checked only when transmission to the wheel is possible.
    /// </summary>
    private bool UserHasUnsavedChanges
    {
      get
      {
        return this._smartControlProfileController.ProfileOnDeviceIsDifferentFromDatabaseProfile(this._simPedalsSprintController) ||
               this._smartControlProfileController.ProfileOnDeviceIsDifferentFromDatabaseProfile(this._simPedalsUltimateController) ||
               this._smartControlProfileController.ProfileOnDeviceIsDifferentFromDatabaseProfile(this._simPedalsRacecenterController) ||
               this._smartControlProfileController.ProfileOnDeviceIsDifferentFromDatabaseProfile(this._simHandbrakeV2Controller) ||
               this._smartControlProfileController.ProfileOnDeviceIsDifferentFromDatabaseProfile(this._simMagShiftController) ||
               this._smartControlProfileController.ProfileOnDeviceIsDifferentFromDatabaseProfile(this._simMagShiftMiniController) ||
               (this._simWheelOneDongleController.IsTransmissionToWheelPossible && this._smartControlProfileController.ProfileOnDeviceIsDifferentFromDatabaseProfile(this._simWheelOneDongleController))
      ;
      }
    }

    /// <summary>
    /// Same short-circuit pattern as UserHasUnsavedChanges, but it asks whether a device's profile
    /// is unknown.
    /// </summary>
    private bool UserHasUnknownProfiles
    {
      get
      {
        return this._smartControlProfileController.ProfileOnDeviceIsUnknown(this._simPedalsSprintController) ||
               this._smartControlProfileController.ProfileOnDeviceIsUnknown(this._simPedalsUltimateController) ||
               this._smartControlProfileController.ProfileOnDeviceIsUnknown(this._simPedalsRacecenterController) ||
               this._smartControlProfileController.ProfileOnDeviceIsUnknown(this._simHandbrakeV2Controller) ||
               this._smartControlProfileController.ProfileOnDeviceIsUnknown(this._simMagShiftController) ||
               this._smartControlProfileController.ProfileOnDeviceIsUnknown(this._simMagShiftMiniController) ||
               (this._simWheelOneDongleController.IsTransmissionToWheelPossible && this._smartControlProfileController.ProfileOnDeviceIsUnknown(this._simWheelOneDongleController))
      ;
      }
    }


    public List<ActiveDeviceProfileViewModel> ActiveDeviceProfileViewModels
    {
      get
      {
        var activeProfile = this._simProfileController.ActiveProfile;
        // With no active profile the list is empty rather than null, which keeps bindings working.
        if (activeProfile == null)
        {
          return new List<ActiveDeviceProfileViewModel>();
        }

        // One entry per device. Devices that are not normally available yield null and are
        // filtered out, so for example two connected devices give two entries.
        var viewModels = new List<ActiveDeviceProfileViewModel?>
                         {
                           this.GenerateActiveDeviceProfileViewModelOrNull(this._simPedalsSprintController, activeProfile.SimPedalsSprint.ProfileId),
                           this.GenerateActiveDeviceProfileViewModelOrNull(this._simPedalsUltimateController, activeProfile.SimPedalsUltimate.ProfileId),
                           this.GenerateActiveDeviceProfileViewModelOrNull(this._simPedalsRacecenterController, activeProfile.SimPedalsRacecenter.ProfileId),
                           this.GenerateActiveDeviceProfileViewModelOrNull(this._simHandbrakeV2Controller, activeProfile.SimHandbrakeV2.ProfileId),
                           this.GenerateActiveDeviceProfileViewModelOrNull(this._simMagShiftController, activeProfile.SimMagShift.ProfileId),
                           this.GenerateActiveDeviceProfileViewModelOrNull(this._simMagShiftMiniController, activeProfile.SimMagShiftMini.ProfileId),
                           this.GenerateActiveDeviceProfileViewModelOrNull(this._simWheelOneDongleController, activeProfile.SimWheelOne.ProfileId),
                         }.Where(x => x != null);

        // Nulls were already removed by the Where clause, so the null-forgiving operator only
        // silences the nullable warning.
        return viewModels.ToList()!;
      }
    }

    public bool IsSaveButtonEnabled
    {
      get => this._isSaveButtonEnabled;
      set
      {
        if (value == this._isSaveButtonEnabled)
        {
          return;
        }

        this._isSaveButtonEnabled = value;
        this.OnPropertyChanged("IsSaveButtonEnabled");
      }
    }

    //Commands:

    public ICommand SaveProfilesCommand => new DelegateCommand(SaveProfiles);
    /// <summary>
    /// Like SaveProfilesCommand, this creates a new command on every read.
    /// </summary>
    public ICommand RestoreCommand => new DelegateCommand(Restore);

    /// <summary>
    /// These properties pass through the child view models' commands instead of wrapping them.
    /// </summary>
    public ICommand SaveProfileAsCommand => this._saveProfileAsWindowViewModel.ShowWindowCommand;
    public ICommand MyProfilesCommand => this._myProfilesWindowViewModel.ShowWindowCommand;

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// The argument is ignored; it exists only to match the subscriber signature of ProfileChanged.
    /// </summary>
    private void ReEvaluateProperties(object? o = null)
    {
      this.IsSaveButtonEnabled = this.UserHasUnsavedChanges;
      // An empty property name tells WPF bindings that every property on this object may have
      // changed.
      this.OnPropertyChanged(string.Empty);
    }


    /// <summary>
    /// Returns true to cancel shutdown. The unknown-profile question comes first. If there are
    /// unknown profiles and the user clicks No, the result is true and the unsaved-changes question
    /// is never asked. If the user clicks Yes, the unsaved-changes check still runs.
    /// </summary>
    public async Task<bool> IsShutdownInterrupted()
    {
      if (this.UserHasUnknownProfiles && AskUser_IfTheyWantToInterruptShutdown_ToDealWithUnknownProfiles())
      {
        return true;
      }

      if (this.UserHasUnsavedChanges && await AskUser_IfTheyWantToInterruptShutDown_ToDealWithUnsavedChanges())
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Yes saves synchronously and lets shutdown continue. No restores the device profiles on the
    /// UI dispatcher and then continues. Cancel or closing the box unblurs the window and
    /// interrupts shutdown. When shutdown continues, the window stays blurred.
    /// </summary>
    private async Task<bool> AskUser_IfTheyWantToInterruptShutDown_ToDealWithUnsavedChanges()
    {
      ApplicationEvents.Instance.BlurSmartControlWindowRequest.Raise(true);
      var dialogResult = MessageBox.Show("You have one or more unsaved changes.\n\n" +
                                         "Click <Yes> to save your changes.\n" +
                                         "Click <No> to discard your changes.\n\n" +
                                         "You can save and load your profiles in the Profile Management tab. Use it to save or apply a profile to your device(s).\n",
                                         "Save changes before closing?", MessageBoxButton.YesNoCancel,
                                         MessageBoxImage.Question, MessageBoxResult.Yes);

      switch (dialogResult)
      {
        case MessageBoxResult.Yes:
          this.SaveProfilesCommand.Execute(null);
          return false;
        case MessageBoxResult.No:
          await Application.Current.Dispatcher.InvokeAsync(() => { this.RestoreCommand.Execute(null); });
          // After the restore, a fixed 350 ms pause runs before the method returns.
          await Task.Delay(TimeSpan.FromMilliseconds(350));
          return false;
        default:
          ApplicationEvents.Instance.BlurSmartControlWindowRequest.Raise(false);
          return true;
      }
    }

    /// <summary>
    /// Returns true to interrupt shutdown. Yes means close anyway, so the method returns false and
    /// leaves the window blurred.
    /// </summary>
    private static bool AskUser_IfTheyWantToInterruptShutdown_ToDealWithUnknownProfiles()
    {
      ApplicationEvents.Instance.BlurSmartControlWindowRequest.Raise(true);
      var dialogResult = MessageBox.Show("You have one or more devices with unknown profiles.\nYou have to apply or create a profile in order to save your changes.\n\n" +
                                         "Click <Yes> to close anyway.\n" +
                                         "Click <No> to return to SmartControl.\n\n" +
                                         "You can save and load your profiles in the Profile Management tab. Use it to save or apply a profile to your device(s).\n",
                                         "Close SmartControl without saving?", MessageBoxButton.YesNo,
                                         MessageBoxImage.Question, MessageBoxResult.Yes);

      var closeAnyway = dialogResult == MessageBoxResult.Yes;
      if (!closeAnyway)
      {
        ApplicationEvents.Instance.BlurSmartControlWindowRequest.Raise(false);
      }

      return !closeAnyway;
    }

    /// <summary>
    /// The new status value is not used; any change simply refreshes the device list.
    /// </summary>
    private void DeviceStatusChangedHandler(ESimDeviceStatus deviceStatus)
    {
      this.OnPropertyChanged("ActiveDeviceProfileViewModels");
    }

    private void Restore()
    {
      this._smartControlProfileController.RestoreProfiles(null);
    }

    /// <summary>
    /// Public so the Save-to request event can call it. The controller must be set before the
    /// dialog opens, because the dialog's Save event passes it back.
    /// </summary>
    public void InvokeSaveProfileToForController(IProfileDevice controller)
    {
      this._saveProfileToWindowViewModel.SetController(controller);
      this._saveProfileToWindowViewModel.ShowWindowCommand.Execute(null);
    }

    private void SaveProfiles()
    {
      _logger.Debug("User is saving profile changes");

      // SaveChangesToActiveProfile runs for each device. Null results are dropped, and the calling
      // thread blocks until every returned task finishes. For example, three devices that return
      // tasks mean three tasks are awaited here.
      Task.WaitAll(new IProfileDevice[]
          {
            this._simPedalsSprintController,
            this._simPedalsUltimateController,
            this._simPedalsRacecenterController,
            this._simHandbrakeV2Controller,
            this._simMagShiftController,
            this._simMagShiftMiniController,
            this._simWheelOneDongleController
          }.Select(this._smartControlProfileController.SaveChangesToActiveProfile)
           .Where(maybeTask => maybeTask != null)
           .ToArray());

      // Set to false directly after the wait, without rechecking UserHasUnsavedChanges.
      this.IsSaveButtonEnabled = false;
    }

    private void SaveProfileTo(IProfileDevice controller, string profileName)
    {
      // The lookup is exact and case-sensitive. If no profile matches, the error is logged and
      // nothing on the device or in the database changes.
      var smartControlProfile = this._dal.FindSmartControlProfileByName(profileName, StringComparison.Ordinal);
      if (smartControlProfile == null)
      {
        _logger.Error($"No profile found with name {profileName}");
        return;
      }

      //Update the profile the user wants to change with the current settings
      controller.UpdateMyProfile(smartControlProfile.SimProfile, this._simProfileController.ActiveProfile!);

      //save to database and activate that profile
      this._dal.UpdateSmartControlProfile(smartControlProfile);

      // Activates the updated profile only on the device of the controller that was saved.
      this._smartControlProfileController.ActivateProfile(smartControlProfile, DeviceSelection.OfController(controller));
    }

    private void SaveProfileAs(string newProfileName)
    {
      _logger.Debug("User is trying to save current profile as {profileName}", newProfileName);

      // The new profile wraps the current active SimProfile, with Id Guid.Empty and a creation
      // timestamp as its description.
      this._dal.CreateSmartControlProfile(new SmartControlProfile
                                          {
                                            Id = Guid.Empty,
                                            Name = newProfileName,
                                            SimProfile = this._simProfileController.ActiveProfile!,
                                            Description = $"Created on {DateTime.Now}.\n"
                                          });

      // The created profile is read back by exact name to get the stored object, which is then
      // activated with a null device selection.
      var smartControlProfile = this._dal.FindSmartControlProfileByName(newProfileName, StringComparison.Ordinal);
      this._smartControlProfileController.ActivateProfile(smartControlProfile, null);
      this.IsSaveButtonEnabled = false;
    }

    /// <summary>
    /// Returns null when the device is not normally available. Otherwise the profile name is null
    /// when there is no usable Id, and the flag says whether the device differs from its stored
    /// profile.
    /// </summary>
    private ActiveDeviceProfileViewModel? GenerateActiveDeviceProfileViewModelOrNull(IProfileDevice deviceController, Guid? profileId)
    {
      if (!deviceController.IsNormallyAvailable)
      {
        //device is not in use
        return null;
      }

      // Both a null Id and Guid.Empty give a null name; any other Id is looked up through
      // DatabaseAccess.
      var smartControlProfileName = profileId == null || Guid.Empty.Equals(profileId) ? null : DatabaseAccess.GetSmartControlProfileNameFromId(profileId.Value);

      return new ActiveDeviceProfileViewModel(deviceController.DeviceName,
                                              smartControlProfileName,
                                              this._smartControlProfileController.ProfileOnDeviceIsDifferentFromDatabaseProfile(deviceController));
    }

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
      this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
