/*
 * Backs a WPF profile page on which the user picks one control on a picture of the wheel and edits
 * its settings for the primary or Fn layer. A pick arrives in one of two ways: as a click, which
 * HandleClickOnImage tests against a list of clickable shapes ordered by surface area, or as a
 * wheel event routed through ShowDigitalInput to ActivateInput. Either way the pick is stored in
 * _selectedInput and ShowSelectedInputConfiguration is called. That method builds a fresh view
 * model for the chosen control and the current layer and hands it to ChangeTo. ChangeTo copies
 * state from the outgoing view model, disposes the replaced one and swaps
 * SelectedInputConfigurationView. Observers on the dongle controller keep the USB state, the
 * output-disable flags and the wheel's active layer in step with the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Models;
using LibEvremex.Sim_Wheel_One.Protocol.Models;
using LibEvremexGui.Util;
using SmartControl.Controller_Wheel_One.Models;
using SmartControl.Controller_Wheel_One.ViewModels.Profile;
using SmartControl.Controller_Wheel_One.Views.Profile;
using SmartControl.Profile.Models;
using SmartControl.ViewModels;
using SmartControl.ViewModels.Framework;

namespace SmartControl.Controller_Wheel_One.ViewModels
{
    public class ProfileViewModel : ProfileViewModelBase
    {
        /// <summary>
        /// Passed to PreloadedBitmapImageCollection.Load together with the overlay file names. The
        /// x/y positions of the clickable shapes below are given as plain numbers and are not
        /// scaled anywhere in this class.
        /// </summary>
        private const int BaseImageWidth = 960;
        /// <summary>
        /// These two ids tag the left and right joystick shapes. They are matched again in
        /// ShowDigitalInput, and ShowSelectedInputConfiguration compares against the left one to
        /// choose the left or right input set.
        /// </summary>
        private const int InputIdJoystickRotaryLeft = 0;
        private const int InputIdJoystickRotaryRight = 1;
        /// <summary>
        /// Sizes of the clickable shapes handed to the circle and rectangle factories. Circles take
        /// one diameter, rectangles a width and a height.
        /// </summary>
        private const int ButtonClickDiameter = 34;
        private const int RotaryClickDiameter = 65;
        private const int JoystickClickDiameter = 38;
        private const int ClutchClickWidth = 52;
        private const int ClutchClickHeight = 47;
        private const int ShifterClickWidth = 70;
        private const int ShifterClickHeight = 96;

        /// <summary>
        /// Overlay images keyed by file name. The OverlayImageName setter looks names up here, and
        /// a name that is not present leaves the current overlay unchanged.
        /// </summary>
        private readonly PreloadedBitmapImageCollection _bitmaps;
        /// <summary>
        /// All clickable shapes in ascending SurfaceArea order, so any FirstOrDefault search over
        /// it returns the smallest matching shape first.
        /// </summary>
        private readonly List<IClickableInput> _clickableInputs;
        private readonly ClutchConfigurationView _clutchConfigurationView;
        private readonly DigitalInputConfigurationView _digitalInputConfigurationView;
        private readonly SimWheelOneDongleController _dongleController;
        private readonly JoystickConfigurationView _joystickConfigurationView;
        private readonly LargeRotaryEncoderConfigurationView _largeRotaryEncoderConfigurationView;
        private readonly NoInputSelectedView _noInputSelectedView;
        private readonly ShifterConfigurationView _shifterConfigurationView;
        /// <summary>
        /// Holds the display text already combined with the layer name by the ActiveInputName
        /// setter, or an empty string.
        /// </summary>
        private string _activeInputName;
        private ELayer _activeLayer;
        private bool _isControlSelected;
        private bool _isDisableOutputsPopupOpen;
        private bool _isFnLayerActiveOnWheel;
        private bool _isReactToButtonPressesEnabled;
        private bool _isReactToFnButtonEnabled;
        private bool _isTelemetryDemoEnabled;
        private bool _isUsbCableConnected;
        /// <summary>
        /// The control currently chosen, or null for none. ShowSelectedInputConfiguration reads it
        /// to decide which configuration view to show.
        /// </summary>
        private IClickableInput _selectedInput;
        private UserControl _selectedInputConfigurationView;

        public ProfileViewModel(
            SimWheelOneDongleController dongleController,
            SmartControlProfileController smartControlProfileController)
            : base(dongleController, smartControlProfileController)
        {
            // Starts as true. However, the USB setter overwrites it on every connect before any
            // disconnect reads it back.
            _wasReactToFnButtonPressEnabled = true;

            _dongleController = dongleController;
            // Each observer below only raises change notifications or updates a flag. The actual
            // values are read back from SteerGenericInterface when bindings ask for them.
            _dongleController.SteerGenericInterface.BatteryInfo.Observe(HandleBatteryInfoChanged);
            _dongleController.SteerGenericInterface.PrimaryOutputsDisabled.Observe(HandlePrimaryOutputsDisabledChanged);
            _dongleController.SteerGenericInterface.SecondaryOutputsDisabled.Observe(HandleSecondaryOutputsDisabledChanged);

            // Each configuration view is created once and reused. Switching controls only replaces
            // a view's DataContext, so view models are rebuilt on every selection while the views
            // are not.
            _noInputSelectedView = new NoInputSelectedView();
            _clutchConfigurationView = new ClutchConfigurationView();
            _digitalInputConfigurationView = new DigitalInputConfigurationView();
            _joystickConfigurationView = new JoystickConfigurationView();
            _largeRotaryEncoderConfigurationView = new LargeRotaryEncoderConfigurationView();
            _shifterConfigurationView = new ShifterConfigurationView();

            ClutchModeViewModel = new ClutchModeViewModel(dongleController);

            string examplesSubDirectory = "Controller Wheel One/Views/Images";
            // The file names in this list must match the overlayImageFilename values used below,
            // because the OverlayImageName setter silently keeps the old image for any name it
            // cannot find.
            _bitmaps = PreloadedBitmapImageCollection.Load(examplesSubDirectory, new List<string>
            {
                "btn00.png", "btn01.png", "btn02.png", "btn03.png", "btn04.png", "btn05.png", "btn06.png",
                "btn07.png", "btn08.png", "btn09.png", "btn10.png", "btn11.png", "btn12.png", "btn13.png",
                "rot00.png", "rot01.png", "rot02.png", "rot03.png", "joystick_l.png", "joystick_r.png",
                "clutch_r.png", "clutch_l.png", "shifter_r.png", "shifter_l.png"
            }, BaseImageWidth);

            // For all items on the generic image of the Controller Wheel One.
            ClickableCircle.Factory buttonFactory = new ClickableCircle.Factory(ButtonClickDiameter, EUserSelectableInputType.DigitalInput);
            // Shifter rectangles are created with this factory, and so are the clutch rectangles
            // further down, after it is re-dimensioned.
            ClickableRectangle.Factory dualPositionSwitchFactory = new ClickableRectangle.Factory(ShifterClickWidth, ShifterClickHeight, EUserSelectableInputType.Shifter);

            List<IClickableInput> inputs = new List<IClickableInput>();
            // Button ids 0 to 13 are used both as the shape id and, in
            // ShowSelectedInputConfiguration, as the EDigitalInputId value via a byte cast.
            inputs.Add(buttonFactory.Create(overlayImageFilename: "btn00.png", inputId: 0, x: 34, y: 33));
            inputs.Add(buttonFactory.Create(overlayImageFilename: "btn01.png", inputId: 1, x: 74, y: 36));
            inputs.Add(buttonFactory.Create(overlayImageFilename: "btn02.png", inputId: 2, x: 110, y: 48));
            inputs.Add(buttonFactory.Create(overlayImageFilename: "btn03.png", inputId: 3, x: 48, y: 73));
            inputs.Add(buttonFactory.Create(overlayImageFilename: "btn04.png", inputId: 4, x: 85, y: 78));

            inputs.Add(buttonFactory.Create(overlayImageFilename: "btn05.png", inputId: 5, x: 191, y: 126));
            inputs.Add(buttonFactory.Create(overlayImageFilename: "btn06.png", inputId: 6, x: 158, y: 194));

            inputs.Add(buttonFactory.Create(overlayImageFilename: "btn07.png", inputId: 7, x: 512, y: 48));
            inputs.Add(buttonFactory.Create(overlayImageFilename: "btn08.png", inputId: 8, x: 548, y: 36));
            inputs.Add(buttonFactory.Create(overlayImageFilename: "btn09.png", inputId: 9, x: 585, y: 33));
            inputs.Add(buttonFactory.Create(overlayImageFilename: "btn10.png", inputId: 10, x: 536, y: 78));
            inputs.Add(buttonFactory.Create(overlayImageFilename: "btn11.png", inputId: 11, x: 572, y: 73));

            inputs.Add(buttonFactory.Create(overlayImageFilename: "btn12.png", inputId: 12, x: 430, y: 126));
            inputs.Add(buttonFactory.Create(overlayImageFilename: "btn13.png", inputId: 13, x: 464, y: 194));

            // rot01 to rot03 are later built with plain buttonFactory.Create, without repeating
            // the diameter or the input type. They therefore get rotary settings only if
            // UsingDiameter and UsingInputType change buttonFactory itself, so the order of these
            // statements matters.
            inputs.Add(buttonFactory.UsingDiameter(RotaryClickDiameter)
                .UsingInputType(EUserSelectableInputType.LargeRotaryEncoder)
                .Create(overlayImageFilename: "rot00.png", inputId: 0, x: 166, y: 70));
            inputs.Add(buttonFactory.Create(overlayImageFilename: "rot01.png", inputId: 1, x: 166, y: 260));
            inputs.Add(buttonFactory.Create(overlayImageFilename: "rot02.png", inputId: 2, x: 454, y: 70));
            inputs.Add(buttonFactory.Create(overlayImageFilename: "rot03.png", inputId: 3, x: 454, y: 260));

            // The same reliance on the factory keeping the last settings applies to joystick_r
            // below. The clutch shapes likewise depend on the prior UsingDimensions call on
            // dualPositionSwitchFactory.
            inputs.Add(buttonFactory.UsingDiameter(JoystickClickDiameter)
                .UsingInputType(EUserSelectableInputType.JoystickRotaryEncoder)
                .Create(overlayImageFilename: "joystick_l.png", inputId: InputIdJoystickRotaryLeft, x: 200, y: 180));
            inputs.Add(buttonFactory.Create(overlayImageFilename: "joystick_r.png", inputId: InputIdJoystickRotaryRight, x: 420, y: 180));

            inputs.Add(dualPositionSwitchFactory.Create(overlayImageFilename: "shifter_l.png", inputId: 0, x: 90, y: 115));
            inputs.Add(dualPositionSwitchFactory.Create(overlayImageFilename: "shifter_r.png", inputId: 1, x: 460, y: 115));

            inputs.Add(dualPositionSwitchFactory.UsingDimensions(ClutchClickWidth, ClutchClickHeight).UsingInputType(EUserSelectableInputType.Clutch).Create(overlayImageFilename: "clutch_l.png", inputId: 0, x: 86, y: 230));
            inputs.Add(dualPositionSwitchFactory.Create(overlayImageFilename: "clutch_r.png", inputId: 1, x: 482, y: 230));

            // Sorting smallest first lets a small button win over a larger shape that overlaps it
            // when a click lands on both. For example, a button circle of diameter 34 sorts before
            // a 70 by 96 shifter rectangle when SurfaceArea follows those sizes. OrderBy is
            // stable, so shapes of equal area keep their insertion order.
            _clickableInputs = inputs.OrderBy(input => input.SurfaceArea).ToList();

            // Both commands only set ActiveLayer; that setter does the refreshing and rebuilds the
            // configuration view.
            SelectPrimaryLayerCommand = new DelegateCommand(() =>
            {
                ActiveLayer = ELayer.Primary;
            });

            SelectFnLayerCommand = new DelegateCommand(() =>
            {
                ActiveLayer = ELayer.Fn;
            });

            // Layer changes reported by the wheel are followed only while IsReactToFnButtonEnabled
            // is true; ObserveLayerChangesOnWheel performs that check.
            _dongleController.ActiveLayer.Observe(ObserveLayerChangesOnWheel);
            ChangeTo(_noInputSelectedView,
                new NoInputSelectedViewModel(_dongleController, this));

            SubscribeToEvents();

            // Setting this to true copies the wheel's current layer into ActiveLayer. The
            // following call then shows the no-input view, because _selectedInput is still null at
            // this point.
            IsReactToFnButtonEnabled = true;
            ShowSelectedInputConfiguration();
        }

        /// <summary>
        /// Remembers the IsReactToFnButtonEnabled value from the moment the USB cable was
        /// connected, so that it can be restored when the cable is removed.
        /// </summary>
        private bool _wasReactToFnButtonPressEnabled;

        public bool IsUsbCableConnected
        {
            get => _isUsbCableConnected;
            // Changes only on a real transition. On connect the Fn-button reaction is saved and
            // switched off; on disconnect the saved value is put back. Putting back true also
            // re-reads the wheel's layer through the IsReactToFnButtonEnabled setter.
            private set
            {
                if (value == _isUsbCableConnected)
                    return;

                _isUsbCableConnected = value;

                if (_isUsbCableConnected)
                {
                    _wasReactToFnButtonPressEnabled = IsReactToFnButtonEnabled;
                    IsReactToFnButtonEnabled = false;
                }
                else
                {
                    IsReactToFnButtonEnabled = _wasReactToFnButtonPressEnabled;
                }

                OnPropertyChanged();
                // The inverse property has no setter of its own, so its change must be announced
                // here.
                OnPropertyChanged("IsUsbCableDisconnected");
            }
        }

        public bool IsUsbCableDisconnected => !IsUsbCableConnected;

        public ICommand SelectPrimaryLayerCommand { get; }
        public ICommand SelectFnLayerCommand { get; }

        /// <summary>
        /// Each layer button is enabled only while the other layer is active. These values refresh
        /// through the empty-name notification in the ActiveLayer setter.
        /// </summary>
        public bool IsSelectPrimaryLayerButtonEnabled => _activeLayer == ELayer.Fn;
        public bool IsSelectFnLayerButtonEnabled => _activeLayer == ELayer.Primary;

        public ELayer ActiveLayer
        {
            get => _activeLayer;
            // Order matters here. Bindings are refreshed first; string.Empty tells WPF that every
            // property changed, which also covers ActiveLayerName and the derived flags. Next the
            // clutch mode view model is told the layer. Finally the configuration view is rebuilt,
            // because each configuration view model is created for one fixed layer.
            set
            {
                if (_activeLayer == value)
                    return;

                _activeLayer = value;
                OnPropertyChanged(string.Empty);
                ClutchModeViewModel.SetLayer(_activeLayer);
                ShowSelectedInputConfiguration();
            }
        }

        public string ActiveLayerName => _activeLayer.GetDescription();

        public BitmapSource OverlayImageSource { get; private set; }

        public string OverlayImageName
        {
            // Write-only. Null clears the overlay. A known name swaps the image, and an unknown
            // name keeps the previous image. The change event is raised in every case.
            set
            {
                if (value == null)
                {
                    OverlayImageSource = null;
                }
                else if (_bitmaps.TryGet(value, out BitmapImage bitmap))
                {
                    OverlayImageSource = bitmap;
                }
                RaisePropertyChangedEvent(nameof(OverlayImageSource));
            }
        }

        public bool IsFnLayerActiveOnWheel
        {
            get => _isFnLayerActiveOnWheel;
            // Set from each joystick input report. The derived IsCurrentLayerFnAndWheelNotInFn is
            // announced too, since it depends on this value.
            set
            {
                if (value == _isFnLayerActiveOnWheel)
                    return;

                _isFnLayerActiveOnWheel = value;
                OnPropertyChanged(nameof(IsCurrentLayerFnAndWheelNotInFn));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True only when the page shows the Fn layer while the wheel itself is not in Fn.
        /// </summary>
        public bool IsCurrentLayerFnAndWheelNotInFn => !IsFnLayerActiveOnWheel && ActiveLayer == ELayer.Fn;

        public bool IsReactToFnButtonEnabled
        {
            get
            {
                return _isReactToFnButtonEnabled;
            }
            // Any assignment of true, even when the flag is already true, first pulls the wheel's
            // current layer into ActiveLayer, because that happens before the equality check.
            // Assigning false leaves the layer as it is.
            set
            {
                if (value)
                {
                    ActiveLayer = _dongleController.ActiveLayer.GetValue();
                }
                if (value == _isReactToFnButtonEnabled)
                {
                    return;
                }
                _isReactToFnButtonEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool IsReactToButtonPressesEnabled
        {
            get => _isReactToButtonPressesEnabled;
            set
            {
                if (value == _isReactToButtonPressesEnabled)
                    return;

                _isReactToButtonPressesEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool IsTelemetryDemoEnabled
        {
            get => _isTelemetryDemoEnabled;
            // The demo is started or stopped only when the value actually changes, so repeated
            // assignments do not send repeated start or stop calls.
            set
            {
                if (value == _isTelemetryDemoEnabled)
                    return;

                _isTelemetryDemoEnabled = value;

                if (_isTelemetryDemoEnabled)
                {
                    _dongleController.StartTelemetryDemo();
                }
                else
                {
                    _dongleController.StopTelemetryDemo();
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// There is no backing field. The getter reads the dongle's observed value and the setter
        /// sends the request to the device. The UI learns of the new value from
        /// HandlePrimaryOutputsDisabledChanged, not from this setter.
        /// </summary>
        public bool IsPrimaryOutputDisabled
        {
            get => _dongleController.SteerGenericInterface.PrimaryOutputsDisabled.GetValue();
            set => _dongleController.SteerGenericInterface.SetPrimaryOutputsDisabled(value);
        }

        /// <summary>
        /// Works like IsPrimaryOutputDisabled, with its refresh coming from
        /// HandleSecondaryOutputsDisabledChanged.
        /// </summary>
        public bool IsSecondaryOutputDisabled
        {
            get => _dongleController.SteerGenericInterface.SecondaryOutputsDisabled.GetValue();
            set => _dongleController.SteerGenericInterface.SetSecondaryOutputsDisabled(value);
        }

        public ClutchModeViewModel ClutchModeViewModel { get; }

        public UserControl SelectedInputConfigurationView
        {
            get => _selectedInputConfigurationView;
            // If the same view is assigned again, only the change notification is raised and
            // nothing is disposed, since ChangeTo may just have replaced that view's DataContext.
            // Assigning a different view disposes the outgoing view's DataContext when it is
            // IDisposable.
            private set
            {
                if (ReferenceEquals(_selectedInputConfigurationView, value))
                {
                    OnPropertyChanged();
                    return;
                }
                if (_selectedInputConfigurationView?.DataContext is IDisposable disposable)
                {
                    disposable.Dispose();
                }
                _selectedInputConfigurationView = value;
                OnPropertyChanged();
            }
        }

        public string ActiveInputName
        {
            get => _activeInputName;
            // Null or empty becomes an empty string. Any other name gets the layer name appended:
            // a name N on a layer whose description is D becomes "N  -  D". The suffix is fixed at
            // assignment time, so it is updated only when ShowSelectedInputConfiguration runs
            // again.
            private set
            {
                _activeInputName = string.IsNullOrEmpty(value)
                    ? string.Empty
                    : value + "  -  " + ActiveLayerName;
                OnPropertyChanged();
            }
        }

        public bool IsControlSelected
        {
            get => _isControlSelected;
            // Also announces IsNoControlSelected, which is its computed inverse. HighlightInput
            // reads this flag to leave the overlay alone while a control is selected.
            private set
            {
                if (value == _isControlSelected)
                    return;

                _isControlSelected = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsNoControlSelected));
            }
        }

        public bool IsNoControlSelected => !_isControlSelected;

        public ICommand ShowDisableOutputsPopup
        {
            get
            {
                // A new command object is created on every read of the property. Running it only
                // opens the popup; closing is done by a binding setting IsDisableOutputsPopupOpen.
                return new DelegateCommand(() =>
                {
                    IsDisableOutputsPopupOpen = true;
                });
            }
        }

        public bool IsDisableOutputsPopupOpen
        {
            get => _isDisableOutputsPopupOpen;
            set
            {
                if (value == _isDisableOutputsPopupOpen)
                    return;

                _isDisableOutputsPopupOpen = value;
                OnPropertyChanged();
            }
        }

        public string EnableDisableOutputsInformation
        {
            get
            {
                // This is fixed help text explaining the two disable-output switches.
                return
                    "Your Brightwell wheel allows you to assign multiple outputs to one physical input. This may lead to difficulties when you are configuring your device in a game." +
                    "\n\nWhen you try to bind a secondary output in a game, the primary output could be registered first. This is what the \"Disable primary outputs\" function is for. It disables all primary outputs of your wheel to make it easier to assign your secondary output." +
                    "\n\nThe \"Disable secondary outputs\" function is useful when you have a very small delay (or no delay) between your primary and secondary output. In this case, the game might only register the secondary output. The \"Disable secondary outputs\" function makes it easier to assign your primary output in a game." +
                    "\n\nDon't forget to turn these functions off again!";
            }
        }

        /// <summary>
        /// Called by the dongle's ActiveLayer observer, and it applies the layer only while the
        /// Fn-button reaction is enabled. While the USB cable is connected that reaction is off, so
        /// wheel layer changes are ignored.
        /// </summary>
        private void ObserveLayerChangesOnWheel(in ELayer layer)
        {
            if (_isReactToFnButtonEnabled)
            {
                ActiveLayer = layer;
            }
        }

        private void SubscribeToEvents()
        {
            _dongleController.JoystickInputReportReceived.Subscribe(HandleJoystickInputReport);
        }

        /// <summary>
        /// Every report updates the flag. Repeated values are dropped by the setter, so only real
        /// changes notify.
        /// </summary>
        private void HandleJoystickInputReport(JoystickInputReport inputReport)
        {
            IsFnLayerActiveOnWheel = inputReport.Layer == ELayer.Fn;
        }

        /// <summary>
        /// The ActiveLayer setter rebuilds the view only if the layer actually changes. The
        /// explicit call that follows covers the case where the page was already on Primary, so the
        /// cleared selection is always shown.
        /// </summary>
        protected override void ResetDeviceToDefaultSettings()
        {
            base.ResetDeviceToDefaultSettings();
            _selectedInput = null;
            ActiveLayer = ELayer.Primary;
            ShowSelectedInputConfiguration();
        }

        /// <summary>
        /// Follows the same steps as ResetDeviceToDefaultSettings after the base restore: selection
        /// cleared, layer back to Primary, view rebuilt.
        /// </summary>
        protected override void RestoreProfile()
        {
            base.RestoreProfile();
            _selectedInput = null;
            ActiveLayer = ELayer.Primary;
            ShowSelectedInputConfiguration();
        }

        private void HandleBatteryInfoChanged(in BatteryInfo value)
        {
            // A null BatteryInfo makes the comparison false, so it counts as disconnected.
            IsUsbCableConnected = value?.UsbCableStatus == EUsbCableStatus.Connected;
        }

        private void HandlePrimaryOutputsDisabledChanged(in bool primaryOutputsDisabled)
        {
            OnPropertyChanged(nameof(IsPrimaryOutputDisabled));
        }

        private void HandleSecondaryOutputsDisabledChanged(in bool secondaryOutputsDisabled)
        {
            OnPropertyChanged(nameof(IsSecondaryOutputDisabled));
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is given, so a bare call
        /// inside a setter announces that property.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string name = null)
        {
            RaisePropertyChangedEvent(name);
        }

        /// <summary>
        /// The point must be in the same coordinates as the shape positions set in the constructor.
        /// A click that hits no shape sets _selectedInput to null, which deselects and shows the
        /// no-input view.
        /// </summary>
        public void HandleClickOnImage(Point point)
        {
            _selectedInput = _clickableInputs.FirstOrDefault(input => input.Contains(point));
            ShowSelectedInputConfiguration();
        }

        /// <summary>
        /// Matches on both type and id, because ids repeat across types (for example, 0 is a
        /// button, a dial, a joystick, a shifter and a clutch). No match deselects, just as a click
        /// on empty space does.
        /// </summary>
        public void ActivateInput(EUserSelectableInputType inputType, int id)
        {
            _selectedInput = _clickableInputs.FirstOrDefault(input => input.InputType == inputType && input.InputId == id);
            ShowSelectedInputConfiguration();
        }

        /// <summary>
        /// Runs synchronously on the UI thread. The action is applied only if the view model now
        /// shown is of type T; otherwise nothing happens.
        /// </summary>
        public void ContentInvoke<T>(Action<T> action)
            where T : ConfigurationViewModelBase
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (SelectedInputConfigurationView?.DataContext is T viewModel)
                {
                    action(viewModel);
                }
            });
        }

        /// <summary>
        /// Selects the control that the given wheel input belongs to. For joysticks and shifters it
        /// then runs the matching command on the new view model. ActivateInput finishes its
        /// dispatched rebuild before returning, so ContentInvoke acts on the freshly created view
        /// model. Inputs not listed here are ignored.
        /// </summary>
        public void ShowDigitalInput(EDigitalInputId inputId)
        {
            switch (inputId)
            {
                // Digital inputs
                case EDigitalInputId.TopLeftClusterTopLeftButton:
                case EDigitalInputId.TopLeftClusterTopMiddleButton:
                case EDigitalInputId.TopLeftClusterTopRightButton:
                case EDigitalInputId.TopLeftClusterBottomLeftButton:
                case EDigitalInputId.TopLeftClusterBottomRightButton:
                case EDigitalInputId.CenterClusterTopLeftButton:
                case EDigitalInputId.CenterClusterBottomLeftButton:
                case EDigitalInputId.TopRightClusterTopLeftButton:
                case EDigitalInputId.TopRightClusterTopMiddleButton:
                case EDigitalInputId.TopRightClusterTopRightButton:
                case EDigitalInputId.TopRightClusterBottomLeftButton:
                case EDigitalInputId.TopRightClusterBottomRightButton:
                case EDigitalInputId.CenterClusterTopRightButton:
                case EDigitalInputId.CenterClusterBottomRightButton:
                    // Relies on the fourteen buttons (TopLeftClusterTopLeftButton to CenterClusterBottomRightButton) having the numeric values 0–13,
                    // which are the ids given to the buttons in the constructor.
                    ActivateInput(EUserSelectableInputType.DigitalInput, (int)inputId);
                    break;
                // Large rotary encoders
                case EDigitalInputId.TopLeftRotaryEncoderPush:
                    // EEncoderId.TopLeft–BottomRight must equal 0–3, the dial ids in the constructor.
                    // HighlightInput uses those literals for the same entries, and
                    // ShowSelectedInputConfiguration casts the ids back to EEncoderId.
                    ActivateInput(EUserSelectableInputType.LargeRotaryEncoder, (int)EEncoderId.TopLeft);
                    break;
                case EDigitalInputId.BottomLeftRotaryEncoderPush:
                    ActivateInput(EUserSelectableInputType.LargeRotaryEncoder, (int)EEncoderId.BottomLeft);
                    break;
                case EDigitalInputId.TopRightRotaryEncoderPush:
                    ActivateInput(EUserSelectableInputType.LargeRotaryEncoder, (int)EEncoderId.TopRight);
                    break;
                case EDigitalInputId.BottomRightRotaryEncoderPush:
                    ActivateInput(EUserSelectableInputType.LargeRotaryEncoder, (int)EEncoderId.BottomRight);
                    break;
                // Joysticks
                case EDigitalInputId.LeftJoystickPush:
                    ActivateInput(EUserSelectableInputType.JoystickRotaryEncoder, InputIdJoystickRotaryLeft);
                    ContentInvoke<JoystickConfigurationViewModel>(vm => vm.JoystickPressButtonPress.Execute(null));
                    break;
                case EDigitalInputId.LeftJoystickUp:
                    ActivateInput(EUserSelectableInputType.JoystickRotaryEncoder, InputIdJoystickRotaryLeft);
                    ContentInvoke<JoystickConfigurationViewModel>(vm => vm.JoystickUpButtonPress.Execute(null));
                    break;
                case EDigitalInputId.LeftJoystickRight:
                    ActivateInput(EUserSelectableInputType.JoystickRotaryEncoder, InputIdJoystickRotaryLeft);
                    ContentInvoke<JoystickConfigurationViewModel>(vm => vm.JoystickRightButtonPress.Execute(null));
                    break;
                case EDigitalInputId.LeftJoystickDown:
                    ActivateInput(EUserSelectableInputType.JoystickRotaryEncoder, InputIdJoystickRotaryLeft);
                    ContentInvoke<JoystickConfigurationViewModel>(vm => vm.JoystickDownButtonPress.Execute(null));
                    break;
                case EDigitalInputId.LeftJoystickLeft:
                    ActivateInput(EUserSelectableInputType.JoystickRotaryEncoder, InputIdJoystickRotaryLeft);
                    ContentInvoke<JoystickConfigurationViewModel>(vm => vm.JoystickLeftButtonPress.Execute(null));
                    break;

                case EDigitalInputId.RightJoystickPush:
                    ActivateInput(EUserSelectableInputType.JoystickRotaryEncoder, InputIdJoystickRotaryRight);
                    ContentInvoke<JoystickConfigurationViewModel>(vm => vm.JoystickPressButtonPress.Execute(null));
                    break;
                case EDigitalInputId.RightJoystickUp:
                    ActivateInput(EUserSelectableInputType.JoystickRotaryEncoder, InputIdJoystickRotaryRight);
                    ContentInvoke<JoystickConfigurationViewModel>(vm => vm.JoystickUpButtonPress.Execute(null));
                    break;
                case EDigitalInputId.RightJoystickRight:
                    ActivateInput(EUserSelectableInputType.JoystickRotaryEncoder, InputIdJoystickRotaryRight);
                    ContentInvoke<JoystickConfigurationViewModel>(vm => vm.JoystickRightButtonPress.Execute(null));
                    break;
                case EDigitalInputId.RightJoystickDown:
                    ActivateInput(EUserSelectableInputType.JoystickRotaryEncoder, InputIdJoystickRotaryRight);
                    ContentInvoke<JoystickConfigurationViewModel>(vm => vm.JoystickDownButtonPress.Execute(null));
                    break;
                case EDigitalInputId.RightJoystickLeft:
                    ActivateInput(EUserSelectableInputType.JoystickRotaryEncoder, InputIdJoystickRotaryRight);
                    ContentInvoke<JoystickConfigurationViewModel>(vm => vm.JoystickLeftButtonPress.Execute(null));
                    break;

                // Relies on (int)EShifterId.Left and Right equalling 0 and 1, the ids given to
                // shifter_l and shifter_r in the constructor. The clutch cases below rely on
                // EClutchId in the same way.
                case EDigitalInputId.LeftShifterPull:
                    ActivateInput(EUserSelectableInputType.Shifter, (int)EShifterId.Left);
                    ContentInvoke<ShifterConfigurationViewModel>(vm => vm.ShifterPullCommand.Execute(null));
                    break;
                case EDigitalInputId.LeftShifterPush:
                    ActivateInput(EUserSelectableInputType.Shifter, (int)EShifterId.Left);
                    ContentInvoke<ShifterConfigurationViewModel>(vm => vm.ShifterPushCommand.Execute(null));
                    break;
                case EDigitalInputId.RightShifterPull:
                    ActivateInput(EUserSelectableInputType.Shifter, (int)EShifterId.Right);
                    ContentInvoke<ShifterConfigurationViewModel>(vm => vm.ShifterPullCommand.Execute(null));
                    break;
                case EDigitalInputId.RightShifterPush:
                    ActivateInput(EUserSelectableInputType.Shifter, (int)EShifterId.Right);
                    ContentInvoke<ShifterConfigurationViewModel>(vm => vm.ShifterPushCommand.Execute(null));
                    break;

                case EDigitalInputId.LeftClutch:
                    ActivateInput(EUserSelectableInputType.Clutch, (int)EClutchId.Left);
                    break;
                case EDigitalInputId.RightClutch:
                    ActivateInput(EUserSelectableInputType.Clutch, (int)EClutchId.Right);
                    break;
            }
        }


        /// <summary>
        /// Shows only the overlay image of the control that the input belongs to and leaves the
        /// selection unchanged. The overlay stays until the next highlight or selection. All five
        /// directions of a joystick, and both pull and push of a shifter, light up the same shape.
        /// </summary>
        public void HighlightInput(EDigitalInputId digitalInputId)
        {
            if (IsControlSelected)
            {
                // Do not change the overlay image while a control is selected.
                return;
            }
            switch (digitalInputId)
            {

                // Digital inputs
                case EDigitalInputId.TopLeftClusterTopLeftButton:
                case EDigitalInputId.TopLeftClusterTopMiddleButton:
                case EDigitalInputId.TopLeftClusterTopRightButton:
                case EDigitalInputId.TopLeftClusterBottomLeftButton:
                case EDigitalInputId.TopLeftClusterBottomRightButton:
                case EDigitalInputId.CenterClusterTopLeftButton:
                case EDigitalInputId.CenterClusterBottomLeftButton:
                case EDigitalInputId.TopRightClusterTopLeftButton:
                case EDigitalInputId.TopRightClusterTopMiddleButton:
                case EDigitalInputId.TopRightClusterTopRightButton:
                case EDigitalInputId.TopRightClusterBottomLeftButton:
                case EDigitalInputId.TopRightClusterBottomRightButton:
                case EDigitalInputId.CenterClusterTopRightButton:
                case EDigitalInputId.CenterClusterBottomRightButton:
                    DoHighlight(EUserSelectableInputType.DigitalInput, (int)digitalInputId);
                    break;
                // Large rotary encoders
                case EDigitalInputId.TopLeftRotaryEncoderPush:
                    DoHighlight(EUserSelectableInputType.LargeRotaryEncoder, 0);
                    break;
                case EDigitalInputId.BottomLeftRotaryEncoderPush:
                    DoHighlight(EUserSelectableInputType.LargeRotaryEncoder, 1);
                    break;
                case EDigitalInputId.TopRightRotaryEncoderPush:
                    DoHighlight(EUserSelectableInputType.LargeRotaryEncoder, 2);
                    break;
                case EDigitalInputId.BottomRightRotaryEncoderPush:
                    DoHighlight(EUserSelectableInputType.LargeRotaryEncoder, 3);
                    break;
                // Joysticks
                case EDigitalInputId.LeftJoystickPush:
                case EDigitalInputId.LeftJoystickUp:
                case EDigitalInputId.LeftJoystickRight:
                case EDigitalInputId.LeftJoystickDown:
                case EDigitalInputId.LeftJoystickLeft:
                    DoHighlight(EUserSelectableInputType.JoystickRotaryEncoder, 0);
                    break;
                case EDigitalInputId.RightJoystickPush:
                case EDigitalInputId.RightJoystickUp:
                case EDigitalInputId.RightJoystickRight:
                case EDigitalInputId.RightJoystickDown:
                case EDigitalInputId.RightJoystickLeft:
                    DoHighlight(EUserSelectableInputType.JoystickRotaryEncoder, 1);
                    break;

                case EDigitalInputId.LeftShifterPull:
                case EDigitalInputId.LeftShifterPush:
                    DoHighlight(EUserSelectableInputType.Shifter, (int)EShifterId.Left);
                    break;
                case EDigitalInputId.RightShifterPull:
                case EDigitalInputId.RightShifterPush:
                    DoHighlight(EUserSelectableInputType.Shifter, (int)EShifterId.Right);
                    break;
                case EDigitalInputId.LeftClutch:
                    DoHighlight(EUserSelectableInputType.Clutch, (int)EClutchId.Left);
                    break;
                case EDigitalInputId.RightClutch:
                    DoHighlight(EUserSelectableInputType.Clutch, (int)EClutchId.Right);
                    break;
            }
        }

        /// <summary>
        /// If no shape has this type and id, the search yields null and the overlay is cleared.
        /// </summary>
        private void DoHighlight(EUserSelectableInputType inputType, int id)
        {
            OverlayImageName = _clickableInputs
                .FirstOrDefault(i => i.InputType == inputType && i.InputId == id)
                ?.OverlayImageFilename;
        }

        private void ShowSelectedInputConfiguration()
        {
            // Marshalled onto the UI thread with a synchronous Invoke. When Application.Current is
            // null, no view is changed at all.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                // With no control chosen, the name, overlay and selection flag are cleared and a
                // fresh no-input view model is installed.
                if (_selectedInput == null)
                {
                    OverlayImageName = null;
                    ActiveInputName = string.Empty;
                    IsControlSelected = false;
                    ChangeTo(_noInputSelectedView, new NoInputSelectedViewModel(_dongleController, this));
                    return;
                }
                OverlayImageName = _selectedInput.OverlayImageFilename;
                IsControlSelected = true;

                switch (_selectedInput.InputType)
                {
                    case EUserSelectableInputType.DigitalInput:
                        // The byte casts turn shape ids back into device enums. For example,
                        // button shape id 5 becomes the EDigitalInputId with value 5, which the
                        // cases in ShowDigitalInput also rely on.
                        EDigitalInputId inputId = (EDigitalInputId)(byte)_selectedInput.InputId;
                        ActiveInputName = inputId.GetPhysicalInputName();
                        // Unlike the other branches, this one sets the view's DataContext directly
                        // instead of going through ChangeTo, so no TryReplicateState call is made
                        // for it.
                        _digitalInputConfigurationView.DataContext = new DigitalInputConfigurationViewModel(_dongleController, inputId, _activeLayer);
                        SelectedInputConfigurationView = _digitalInputConfigurationView;
                        break;
                    case EUserSelectableInputType.LargeRotaryEncoder:
                        EEncoderId encoderId = (EEncoderId)(byte)_selectedInput.InputId;
                        ActiveInputName = encoderId.GetPhysicalInputName();
                        // TopLeft, BottomLeft and BottomRight map to their own push input. Any other
                        // encoder id, TopRight included, falls through to TopRightRotaryEncoderPush.
                        EDigitalInputId digitalInputId = encoderId == EEncoderId.TopLeft
                            ? EDigitalInputId.TopLeftRotaryEncoderPush
                            : encoderId == EEncoderId.BottomLeft
                                ? EDigitalInputId.BottomLeftRotaryEncoderPush
                                : encoderId == EEncoderId.BottomRight
                                    ? EDigitalInputId.BottomRightRotaryEncoderPush
                                    : EDigitalInputId.TopRightRotaryEncoderPush;
                        LargeRotaryEncoderConfigurationViewModel largeRotaryEncoderVm = new LargeRotaryEncoderConfigurationViewModel(_dongleController, _activeLayer, digitalInputId, encoderId);
                        ChangeTo(_largeRotaryEncoderConfigurationView, largeRotaryEncoderVm);
                        break;
                    case EUserSelectableInputType.JoystickRotaryEncoder:
                        EJoystickId joystickId = (EJoystickId)(byte)_selectedInput.InputId;
                        ActiveInputName = joystickId.GetPhysicalInputName();
                        // Id 0 selects the left joystick inputs with encoder CenterLeft, and any
                        // other id selects the right set with CenterRight.
                        JoystickConfigurationViewModel joystickVm = _selectedInput.InputId == InputIdJoystickRotaryLeft
                            ? new JoystickConfigurationViewModel(_dongleController,
                                _activeLayer,
                                EDigitalInputId.LeftJoystickLeft,
                                EDigitalInputId.LeftJoystickRight,
                                EDigitalInputId.LeftJoystickUp,
                                EDigitalInputId.LeftJoystickDown,
                                EDigitalInputId.LeftJoystickPush,
                                EEncoderId.CenterLeft)
                            : new JoystickConfigurationViewModel(_dongleController,
                                _activeLayer,
                                EDigitalInputId.RightJoystickLeft,
                                EDigitalInputId.RightJoystickRight,
                                EDigitalInputId.RightJoystickUp,
                                EDigitalInputId.RightJoystickDown,
                                EDigitalInputId.RightJoystickPush,
                                EEncoderId.CenterRight);
                        
                        // Copies state from the view model currently shown, for example the
                        // previous joystick's, into the new one. This happens before ChangeTo
                        // disposes the old one. ChangeTo makes a second attempt when the new model
                        // implements IReplicatesState.
                        joystickVm.TryReplicateState(SelectedInputConfigurationView.DataContext);
                        
                        ChangeTo(_joystickConfigurationView, joystickVm);
                        break;
                    case EUserSelectableInputType.Clutch:
                        EClutchId clutchId = (EClutchId)(byte)_selectedInput.InputId;
                        ActiveInputName = clutchId.GetPhysicalInputName();
                        ChangeTo(_clutchConfigurationView, new ClutchConfigurationViewModel(_dongleController, clutchId, _activeLayer));
                        break;
                    case EUserSelectableInputType.Shifter:
                        EShifterId shifterId = (EShifterId)(byte)_selectedInput.InputId;
                        ActiveInputName = shifterId.GetPhysicalInputName();   
                        // EShifterId.Left picks the left pull and push inputs, and any other
                        // shifter id falls to the right pair.
                        EDigitalInputId inputIdPull = shifterId == EShifterId.Left 
                                                        ? EDigitalInputId.LeftShifterPull 
                                                        : EDigitalInputId.RightShifterPull;
                        EDigitalInputId inputIdPush = shifterId == EShifterId.Left 
                                                        ? EDigitalInputId.LeftShifterPush 
                                                        : EDigitalInputId.RightShifterPush;
                        ShifterConfigurationViewModel shifterVm = new ShifterConfigurationViewModel(_dongleController, shifterId, _activeLayer, inputIdPush, inputIdPull);
                        
                        // State is copied from the outgoing view model before ChangeTo replaces
                        // and disposes it, the same step as for joysticks.
                        shifterVm.TryReplicateState(SelectedInputConfigurationView.DataContext);
                        
                        ChangeTo(_shifterConfigurationView, shifterVm);
                        break;
                }
            });
        }

        /// <summary>
        /// The steps run in a fixed order: copy state, dispose, assign, select. The source of the
        /// copy is the shown view's DataContext, which may be the very object about to be disposed
        /// when newControl is already on screen, so it must be read first.
        /// </summary>
        private void ChangeTo(UserControl newControl, object newDataContext)
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                if (newDataContext is IReplicatesState consumingReplicatesState)
                {
                    consumingReplicatesState.TryReplicateState(SelectedInputConfigurationView.DataContext);
                }
                // Disposes the view model this reused view held before, which may differ from the
                // one shown. The SelectedInputConfigurationView setter separately disposes the
                // outgoing view's model when the view itself changes.
                if (newControl.DataContext is IDisposable disposable)
                {
                    disposable.Dispose();
                }
                newControl.DataContext = newDataContext;
                SelectedInputConfigurationView = newControl;
            });
        }
    }
}
