using LibEvremex.Framework;
using LibMvvm;

namespace LibEvremexGui.ViewModel
{
    /// <summary>
    /// Defines the base view model for windows in a mainview docking system
    /// </summary>
    public class SmartControlWindowBaseViewModel : ObservableObject
    {
        private int _blurRadius;
        private MainViewModel? _mainViewModel;
        private bool _overlayVisibility;

        /// <summary>
        /// Read from BuildInfo on every access. Being static, it is the same for all window view
        /// models.
        /// </summary>
        public static string AboutboxVersion => BuildInfo.VersionInformation.FullApplicationVersion;
        
        /// <summary>
        /// Gets the main window view model
        /// </summary>
        public MainViewModel? MainWindowContent
        {
            get => _mainViewModel;
            set
            {
                // Reference comparison: assigning the same instance raises no notification.
                if (_mainViewModel == value)
                {
                    return;
                }

                _mainViewModel = value;
                RaisePropertyChangedEvent();
            }
        }

        /// <summary>
        /// Gets or sets the visibility of the overlay
        /// </summary>
        public bool OverlayVisibility
        {
            get => _overlayVisibility;
            set
            {
                // There is no equality check, so every assignment raises PropertyChanged, even
                // with an unchanged value.
                _overlayVisibility = value;
                RaisePropertyChangedEvent();
            }
        }

        /// <summary>
        /// Gets or sets the blur radius of the main window blurring
        /// </summary>
        public int BlurRadius
        {
            get => _blurRadius;
            set
            {
                if (_blurRadius == value)
                {
                    return;
                }

                _blurRadius = value;
                RaisePropertyChangedEvent();
            }
        }

        /// <summary>
        ///  Defines the event occurred status when the Close-Button in the dialog is clicked
        /// </summary>
        public EventWrapper<object> CloseApplicationStatusChanged;

        /// <summary>
        /// Enables the Blurring of the window and sets the overlay visibility 
        /// </summary>
        public void EnableWindowBlur()
        {
            // A radius of 5 blurs the window behind the overlay. DisableWindowsBlur resets both
            // values in reverse order.
            BlurRadius = 5;
            OverlayVisibility = true;
        }

        /// <summary>
        /// Disables <see cref="EnableWindowBlur"/>
        /// </summary>
        public void DisableWindowsBlur()
        {
            OverlayVisibility = false;
            BlurRadius = 0;
        }
    }

    /// <summary>
    /// Defines the main application dialog view model which can be used for various
    /// purposes in a mainview docking system
    /// </summary>
    public class SmartControlWindowViewModel : SmartControlWindowBaseViewModel
    {
        public SmartControlWindowViewModel(MainViewModel mainViewModel)
        {
            // Only this subclass creates CloseApplicationStatusChanged; in the base class it stays
            // null.
            MainWindowContent = mainViewModel;
            CloseApplicationStatusChanged = new EventWrapper<object>();
        }
    }
}
