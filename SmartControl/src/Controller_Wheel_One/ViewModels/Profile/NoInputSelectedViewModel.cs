/*
 * Backs the panel shown when no input is selected. It lists the active profile's Fn inputs,
 * rebuilds that list whenever the profile raises ProfileChanged, and lets the user pick one entry.
 * Picking an entry highlights that input through the parent ProfileViewModel, and the activate
 * command opens its digital input settings on the Primary layer.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using LibEvremex.Sim_Wheel_One;
using LibEvremex.Sim_Wheel_One.Enum;
using SmartControl.ViewModels.Framework;

namespace SmartControl.Controller_Wheel_One.ViewModels.Profile;

public class NoInputSelectedViewModel : ConfigurationViewModelBase
{
    /// <summary>
    /// Captured once, so Dispose unsubscribes from the same profile object the constructor
    /// subscribed to.
    /// </summary>
    private readonly SimWheelOneProfile _activeProfile;
    private readonly ProfileViewModel _profileViewModel;
    
    public NoInputSelectedViewModel(SimWheelOneDongleController dongleController, ProfileViewModel profileViewModel) : base(dongleController)
    {
        _profileViewModel = profileViewModel;
        _activeProfile = DongleController.ActiveProfile;
        _activeProfile.ProfileChanged.Subscribe(HandleActiveProfileChanged);
        // Fills the list at once instead of waiting for the first profile change; the handler
        // ignores its argument.
        HandleActiveProfileChanged(null);
    }

    public ObservableCollection<FnInputViewModel> FnInputs { get; } = new();
    /// <summary>
    /// Both flags are computed, so the rebuild announces them by hand after it changes FnInputs.
    /// </summary>
    public bool HasFnInputs => FnInputs.Count > 0;
    public bool HasNoFnInputs => !HasFnInputs;

    private FnInputViewModel? _selectedFnInput;
    public FnInputViewModel? SelectedFnInput
    {
        get => _selectedFnInput;
        set
        {
            // Setting null clears the selection and notifies, but highlights nothing.
            if(Equals(value, _selectedFnInput))
                return;
            _selectedFnInput = value;
            OnPropertyChanged();
                
            if(SelectedFnInput is not { } inputModel)
                return;
            
            _profileViewModel.HighlightInput(inputModel.InputId);
        }
    }

    /// <summary>
    /// Runs synchronously on the UI dispatcher and does nothing when no Fn input is selected.
    /// </summary>
    public ICommand ActivateSelectedFnInputCommand => new DelegateCommand(() =>
    {
        Application.Current?.Dispatcher.Invoke(() =>
        {
            if (SelectedFnInput is not { } inputModel)
                return;
            
            _profileViewModel.ShowDigitalInput(inputModel.InputId);
            // The input is shown first, then the layer is switched to Primary.
            _profileViewModel.ActiveLayer = ELayer.Primary;
        });
    });

    private void HandleActiveProfileChanged(object t)
    {
        // The rebuild is queued on the UI dispatcher so the observable collection is changed on
        // the UI thread; when there is no Application, nothing is refreshed.
        Application.Current?.Dispatcher.InvokeAsync(() =>
        {
            FnInputs.Clear();
            _activeProfile.GetFnInputs()
                .Select(fnInput => new FnInputViewModel(fnInput))
                .ToList()
                .ForEach(FnInputs.Add);
            
            OnPropertyChanged(nameof(HasFnInputs));
            OnPropertyChanged(nameof(HasNoFnInputs));
        });
    }

    public override void Dispose()
    {
        _activeProfile.ProfileChanged.Unsubscribe(HandleActiveProfileChanged);
    }
}
