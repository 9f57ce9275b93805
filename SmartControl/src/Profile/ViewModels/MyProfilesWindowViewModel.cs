/*
 * Backs a modal dialog for managing stored SmartControl profiles. It keeps the list and the
 * current selection in step with the DAL singleton: it reloads whenever the DAL raises
 * DatabaseChanged, and it writes a selected profile back whenever that profile raises Changed.
 * Delete, copy and import only change the database and then rely on that reload to update the list
 * and fix the selection. Apply closes the dialog and then activates the selected profile on the
 * devices chosen in ApplyProfileToDevicesViewModel. Computed properties such as button enablement
 * and cursor have no setters, so the setters that affect them raise notifications for them by
 * name.
 */
using LibEvremex;
using LibEvremex.Framework;
using NLog;
using SmartControl.Profile.Models;
using SmartControl.Profile.Views;
using SmartControl.ViewModels.Framework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Window = System.Windows.Window;

namespace SmartControl.Profile.ViewModels
{
  public class MyProfilesWindowViewModel : INotifyPropertyChanged
  {
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Set only by ShowWindow while the dialog is open and cleared by CloseWindow, so closing with
    /// no open dialog does nothing.
    /// </summary>
    private MyProfilesWindow? _window;

    private readonly DAL _dal;
    private readonly ProfileImportExport _profileImportExport;
    private readonly SimProfileController _simProfileController;
    private readonly SmartControlProfileController _smartControlProfileController;

    public MyProfilesWindowViewModel(SimController simController, SmartControlProfileController smartControlProfileController)
    {
      this._dal = DAL.Instance;
      this._simProfileController = simController.SimProfileController;
      this._smartControlProfileController = smartControlProfileController;
      this._profileImportExport = new ProfileImportExport();
      _window = null;

      this.ApplyProfileToDevicesViewModel = new Controls.ApplyProfileToDevicesViewModel(simController);
      // Apply enablement is read from the device selection, which this view model does not own, so
      // it is re-announced on every selection change.
      this.ApplyProfileToDevicesViewModel.SelectionChanged += () => { this.OnPropertyChanged("IsApplySelectedSmartControlProfileButtonEnabled"); };

      // The handler is subscribed first and then called once, so the list is filled and the first
      // profile selected before any database change arrives.
      this._dal.DatabaseChanged += this.ReloadSmartControlProfiles;
      this.ReloadSmartControlProfiles();
    }

    //Commands:

    public ICommand ShowWindowCommand => new DelegateCommand(ShowWindow);
    /// <summary>
    /// Each getter builds a new DelegateCommand instance around the same private method.
    /// </summary>
    public ICommand CloseWindowCommand => new DelegateCommand(CloseWindow);
    public ICommand DeleteSelectedSmartControlProfileCommand => new DelegateCommand(DeleteSelectedSmartControlProfile);
    public ICommand CopySelectedSmartControlProfileCommand => new DelegateCommand(CopySelectedSmartControlProfile);
    public ICommand ApplySelectedSmartControlProfileCommand => new DelegateCommand(ApplySelectedSmartControlProfile);
    public ICommand ImportSmartControlProfileFromFileCommand => new DelegateCommand(ImportSmartControlProfileFromFile);
    public ICommand ExportSelectedSmartControlProfileToFileCommand => new DelegateCommand(ExportSelectedSmartControlProfileToFile);

    //Logic
    public Controls.ApplyProfileToDevicesViewModel ApplyProfileToDevicesViewModel { get; }
    public bool IsApplySelectedSmartControlProfileButtonEnabled => this.ApplyProfileToDevicesViewModel.DeviceSelection.AnySelected;
    /// <summary>
    /// Delete needs a selection that is not the Default profile and at least two profiles in the
    /// list. With a single profile, Count() is 1, so the last remaining profile can never be
    /// deleted.
    /// </summary>
    public bool IsDeleteSelectedSmartControlProfileButtonEnabled => this.IsSmartControlProfileSelected && !this.IsSelectedSmartControlProfileReadOnly && this.SmartControlProfiles.Count() > 1;

    public bool IsSmartControlProfileSelected => this.SelectedSmartControlProfile != null;
    /// <summary>
    /// Case-insensitive match on the name "Default". With no selection the name is null,
    /// String.Compare returns non-zero, and the result is false.
    /// </summary>
    public bool IsSelectedSmartControlProfileReadOnly => String.Compare("Default", this.SelectedSmartControlProfile?.Name, StringComparison.InvariantCultureIgnoreCase) == 0;
    public System.Windows.Input.Cursor SelectedSmartControlProfileNameTextBoxCursor => (this.IsSelectedSmartControlProfileReadOnly) ? System.Windows.Input.Cursors.No : System.Windows.Input.Cursors.IBeam;
    public bool IsSelectedSmartControlProfileNameEditable => !this.IsSelectedSmartControlProfileReadOnly;

    public event PropertyChangedEventHandler? PropertyChanged;

    private List<SmartControlProfile> _smartControlProfiles = null!;
    public List<SmartControlProfile> SmartControlProfiles
    {
      get { return this._smartControlProfiles; }
      set
      {
        // List<T> does not override Equals, so this is a reference check: each freshly fetched
        // list passes and raises notifications.
        if (Equals(value, this._smartControlProfiles))
        {
          return;
        }

        this._smartControlProfiles = value;
        this.OnPropertyChanged("SmartControlProfiles");
        // Delete enablement depends on the profile count, so it is refreshed with the list.
        this.OnPropertyChanged("IsDeleteSelectedSmartControlProfileButtonEnabled");
      }
    }

    private SmartControlProfile? _selectedSmartControlProfile = null;
    public SmartControlProfile? SelectedSmartControlProfile
    {
      get { return this._selectedSmartControlProfile; }
      set
      {
        // Skipping an equal value stops the Changed handler from being unhooked and hooked again
        // for the same profile.
        if (Equals(value, this._selectedSmartControlProfile))
        {
          return;
        }

        //unbind from old profile (if any)
        if (this._selectedSmartControlProfile != null)
        {
          // Without unhooking, edits to a profile that is no longer selected would keep being
          // written to the database.
          this._selectedSmartControlProfile.Changed -= this.SmartControlProfileChangedHandler;
        }

        this._selectedSmartControlProfile = value;

        //bind new profile (if any)
        if (this._selectedSmartControlProfile != null)
        {
          //when a SmartControlProfile is changed, update it on the database as well.
          this._selectedSmartControlProfile.Changed += this.SmartControlProfileChangedHandler;
        }


        this.OnPropertyChanged("SelectedSmartControlProfile");

        // These four derived properties all read SelectedSmartControlProfile, so each is
        // re-announced after a selection change.
        this.OnPropertyChanged("IsSelectedSmartControlProfileReadOnly");
        this.OnPropertyChanged("IsSelectedSmartControlProfileNameEditable");
        this.OnPropertyChanged("IsDeleteSelectedSmartControlProfileButtonEnabled");
        this.OnPropertyChanged("SelectedSmartControlProfileNameTextBoxCursor");
      }
    }

    /// <summary>
    /// If no profile in the current list has the Id, the selection stays as it was.
    /// </summary>
    public void TryToSelectProfileWithId(Guid id)
    {
      var maybeProfile = this.SmartControlProfiles.FirstOrDefault((smartControlProfile) => smartControlProfile.Id.Equals(id));

      if (maybeProfile != null)
      {
        this.SelectedSmartControlProfile = maybeProfile;
      }
    }

    /// <summary>
    /// Each Changed event writes the whole profile through the DAL.
    /// </summary>
    private void SmartControlProfileChangedHandler(SmartControlProfile smartControlProfile)
    {
      _logger.Debug("SmartControl Profile {profile} has been updated.", smartControlProfile);
      this._dal.UpdateSmartControlProfile(smartControlProfile);
    }

    public void ShowWindow()
    {
      // Every time the dialog opens, all devices start out selected.
      this.ApplyProfileToDevicesViewModel.SelectAllDevices();

      this._window = new MyProfilesWindow
      {
        Owner = Window.GetWindow(Application.Current.MainWindow),
        DataContext = this
      };
      // The main window is blurred once the dialog has loaded and unblurred on Closed. Closed
      // fires however the dialog is closed, including from the title bar.
      this._window.Loaded += (_, __) => { ApplicationEvents.Instance.BlurSmartControlWindowRequest.Raise(true); };
      this._window.Closed += (_, __) => { ApplicationEvents.Instance.BlurSmartControlWindowRequest.Raise(false); };

      // ShowDialog blocks the caller until the dialog closes.
      this._window.ShowDialog();
    }

    public void CloseWindow()
    {
      this._window?.Close();
      this._window = null;
    }

    private void DeleteSelectedSmartControlProfile()
    {
      if (!this.IsSmartControlProfileSelected)
      {
        _logger.Info("User is trying to delete a profile while none is selected.");
        return;
      }

      // No is the default button, so pressing Enter does not delete.
      var confirmation = MessageBox.Show($"Are you sure you want to delete profile '{this.SelectedSmartControlProfile!.Name}'?",
                                         "SmartControl - My Profiles",
                                         MessageBoxButton.YesNo,
                                         MessageBoxImage.Warning,
                                         MessageBoxResult.No);

      if (confirmation != MessageBoxResult.Yes)
      {
        _logger.Debug("Not deleting profile {profile} - operation cancelled by user", this.SelectedSmartControlProfile);
        return;
      }

      _logger.Info("Deleting profile {profile}", this.SelectedSmartControlProfile);
      // Only the database is changed here. Removing the profile from the list and choosing a new
      // selection happen in ReloadSmartControlProfiles when DatabaseChanged fires.
      this._dal.DeleteSmartControlProfileById(this.SelectedSmartControlProfile.Id);
    }

    private void CopySelectedSmartControlProfile()
    {
      if (!this.IsSmartControlProfileSelected)
      {
        _logger.Info("User is trying to copy a profile while none is selected.");
        return;
      }

      _logger.Info("Copying profile {profile}", this.SelectedSmartControlProfile);
      this._dal.CopySmartControlProfile(this.SelectedSmartControlProfile!);
      // Selects whatever is last in SmartControlProfiles after the copy. This depends on the list
      // having been reloaded through DatabaseChanged during the copy call.
      this.SelectedSmartControlProfile = this.SmartControlProfiles.LastOrDefault();
    }

    private void ApplySelectedSmartControlProfile()
    {
      if (!this.IsSmartControlProfileSelected)
      {
        _logger.Info("User is trying to apply a profile while none is selected.");
        return;
      }

      // The dialog is closed before activation, and the selection is read after closing.
      // CloseWindow does not clear the selection.
      this.CloseWindow();
      _logger.Info("Activating profile {profile}.", this.SelectedSmartControlProfile);
      this._smartControlProfileController.ActivateProfile(this.SelectedSmartControlProfile!, this.ApplyProfileToDevicesViewModel.DeviceSelection);
    }

    private void ImportSmartControlProfileFromFile()
    {
      SmartControlProfile? imported;
      try
      {
        // Any exception from Import aborts the whole import, and nothing is written to the
        // database.
        imported = this._profileImportExport.Import(this._simProfileController);
      }
      catch (Exception e)
      {
        _logger.Error(e, "An error occured while importing a profile from an XML file. Showing error to user and ignoring import.");
        // Only the three known profile-file exceptions show their own message to the user; every
        // other exception shows a generic text.
        MessageBox.Show(e is FileDoesNotContainSmartControlProfile || e is FileDoesNotContainValidProfileException || e is UnknownProfileVersionException ? e.Message : "An unexpected error occurred while importing a profile from a file.", "Profile Import Error", MessageBoxButton.OK, MessageBoxImage.Error);

        return;
      }

      if (imported == null)
      {
        _logger.Debug("No profile returned by profile import.");
        return;
      }

      _logger.Debug("Creating new profile {profile}", imported);
      this._dal.CreateSmartControlProfile(imported);
      // The stored profile is looked up again by exact (ordinal) name to get its database Id. It
      // is selected only if that Id is in the current list.
      var createdProfile = this._dal.FindSmartControlProfileByName(imported.Name, StringComparison.Ordinal);
      this.TryToSelectProfileWithId(createdProfile.Id);
    }

    private void ExportSelectedSmartControlProfileToFile()
    {
      if (!this.IsSmartControlProfileSelected)
      {
        _logger.Info("User is trying to export a profile while none is selected.");
        return;
      }

      // Exports through a new ProfileImportExport rather than the _profileImportExport field.
      new ProfileImportExport().Export(this.SelectedSmartControlProfile!);
    }

    private void ReloadSmartControlProfiles()
    {
      this.SmartControlProfiles = this._dal.GetSmartControlProfiles();

      //if the selected profile is deleted, select the first profile.
      //And if the selected profile is null, also select the first profile.

      if (this.SelectedSmartControlProfile == null || !this.SmartControlProfiles.Select(x => x.Id).Contains(this.SelectedSmartControlProfile.Id))
      {
        // Covers both a missing selection and a deleted one. For example, if the selected Id is no
        // longer in the reloaded list, the first profile is selected; an empty list leaves the
        // selection null.
        this.SelectedSmartControlProfile = this.SmartControlProfiles.FirstOrDefault();
      }
    }

    /// <summary>
    /// Callers in this class pass property names explicitly, so CallerMemberName does not supply
    /// the name.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
