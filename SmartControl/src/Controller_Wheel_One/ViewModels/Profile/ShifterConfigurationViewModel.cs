/*
 * Drives the settings panel for a shifter with push and pull inputs. Only one input's digital
 * input settings are shown at a time, and commands switch between them. Each switch builds a new
 * child view and view model and disposes the previous one. The panel also opens a modal
 * calibration window for the shifter, blurring the main window while it is open, and can copy the
 * selected input from another instance through IReplicatesState.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LibEvremex.Sim_Wheel_One;
using LibEvremex.Sim_Wheel_One.Enum;
using SmartControl.Controller_Wheel_One.ViewModels.Calibration;
using SmartControl.Controller_Wheel_One.Views.Calibration;
using SmartControl.Controller_Wheel_One.Views.Profile;
using SmartControl.ViewModels.Framework;

namespace SmartControl.Controller_Wheel_One.ViewModels.Profile;

public class ShifterConfigurationViewModel : ConfigurationViewModelBase, IReplicatesState
{
    private enum ESelectedInput : int
    {
        Push,
        Pull
    }
    
    private readonly EShifterId _shifterId;
    private readonly EDigitalInputId _pushId;
    private readonly EDigitalInputId _pullId;
    private readonly ELayer _layer;
    
    /// <summary>
    /// Records which input's settings are shown; the constructor starts it at Pull.
    /// </summary>
    private ESelectedInput _selectedInput;
    
    private ShifterCalibrationWindowViewModel _shifterCalibrationWindowViewModel;
    private ShifterCalibrationWindow _shifterCalibrationWindow;
    private UserControl _activeConfigurationView;
    
    /// <summary>
    /// The button for the input already shown is disabled. After selecting Push, for example,
    /// PushButtonEnabled is false and PullButtonEnabled is true.
    /// </summary>
    public bool PushButtonEnabled { get; private set; } = true;
    public bool PullButtonEnabled { get; private set; } = true;
    
    public ShifterConfigurationViewModel(SimWheelOneDongleController dongleController, EShifterId shifterId, ELayer layer, EDigitalInputId pushId, EDigitalInputId pullId) : base(dongleController)
    {
        _shifterId = shifterId;
        _layer = layer;
        _pushId = pushId;
        _pullId = pullId;
        
        ActivateInput(ESelectedInput.Pull);
    }
    
    public ICommand ShifterPushCommand => new DelegateCommand(() =>
    {
        ActivateInput(ESelectedInput.Push);
    });

    public ICommand ShifterPullCommand => new DelegateCommand(() =>
    {
        ActivateInput(ESelectedInput.Pull);
    });
    
    public UserControl ActiveConfigurationView
    {
        get => _activeConfigurationView;
        private set
        {
            // Before the view is replaced, the outgoing view's data context is disposed if it
            // implements IDisposable, so each switch releases the child view model it replaces.
            if(Equals(value, _activeConfigurationView))
                return;
            
            (_activeConfigurationView?.DataContext as IDisposable)?.Dispose();
            _activeConfigurationView = value;
            OnPropertyChanged();
        }
    }
    
    /// <summary>
    /// Builds a new calibration view model and window on each run, with the main window as owner.
    /// ShowDialog blocks until the window closes, and the Closed handler then removes the blur and
    /// disposes that view model.
    /// </summary>
    public ICommand ShowShifterCalibrationWindowCommand => new DelegateCommand(() =>
    {
        _shifterCalibrationWindowViewModel = new ShifterCalibrationWindowViewModel(DongleController, _shifterId);
        _shifterCalibrationWindow = new ShifterCalibrationWindow
        {
            DataContext = _shifterCalibrationWindowViewModel,
            Owner = Window.GetWindow(Application.Current.MainWindow)
        };
        
        _shifterCalibrationWindow.Loaded += (_, __) =>
        {
            ApplicationEvents.Instance.BlurSmartControlWindowRequest.Raise(true);
        };
        _shifterCalibrationWindow.Closed += (_, __) =>
        {
            ApplicationEvents.Instance.BlurSmartControlWindowRequest.Raise(false);
            _shifterCalibrationWindowViewModel.Dispose();
        };
        _shifterCalibrationWindow.ShowDialog();
    });
    
    /// <summary>
    /// Accepts only another ShifterConfigurationViewModel and ignores any other object. The other
    /// instance's selection is reapplied, which builds new child views for this instance's own ids
    /// and layer.
    /// </summary>
    public void TryReplicateState(in object that)
    {
        if(that is not ShifterConfigurationViewModel otherViewModel)
            return;
        ActivateInput(otherViewModel._selectedInput);
    }
    
    private void ActivateInput(in ESelectedInput input)
    {
        _selectedInput = input;
        
        PushButtonEnabled = input != ESelectedInput.Push;
        PullButtonEnabled = input != ESelectedInput.Pull;
        OnPropertiesChanged(nameof(PushButtonEnabled), nameof(PullButtonEnabled));
            
        // A value outside the two enum members throws ArgumentOutOfRangeException.
        ActiveConfigurationView = input switch
        {
            ESelectedInput.Push => new DigitalInputConfigurationView { DataContext = new DigitalInputConfigurationViewModel(DongleController, _pushId, _layer) },
            ESelectedInput.Pull => new DigitalInputConfigurationView { DataContext = new DigitalInputConfigurationViewModel(DongleController, _pullId, _layer) },
            _ => throw new ArgumentOutOfRangeException(nameof(input), input, null)
        };
    }
    
    /// <summary>
    /// Releases the last calibration view model, if one was created, and the view model behind the
    /// shown configuration view.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if(!disposing)
            return;
        _shifterCalibrationWindowViewModel?.Dispose();
        (_activeConfigurationView?.DataContext as IDisposable)?.Dispose();
    }

    public sealed override void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Explicit interface member that forwards to the public method.
    /// </summary>
    void IReplicatesState.TryReplicateState(in object that)
    {
        TryReplicateState(that);
    }
}
