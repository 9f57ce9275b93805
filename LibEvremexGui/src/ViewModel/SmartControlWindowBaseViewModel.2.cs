using LibEvremex.Framework;
using LibMvvm;

namespace LibEvremexGui.ViewModel
{
    public class SmartControlWindowBaseViewModel : ObservableObject
    {
        /// <summary>
        /// Set by the subclass constructor through MainWindowContent.
        /// </summary>
        MainViewModel _mainViewModel;

        /// <summary>
        /// Labels for the about box platform suffix.
        /// </summary>
        protected const string PLATFORM_X86 = "(32-bits)";
        protected const string PLATFORM_X64 = "(64-bits)";

        protected string _aboutboxVersion;
        /// <summary>
        /// Gets the version number of the about box, e.g. "20.5.1.90 (64-bits)".
        /// </summary>
        public string AboutboxVersion => _aboutboxVersion;

        /// <summary>
        /// Overlay and blur start off, so content is usable until EnableWindowBlur is called.
        /// </summary>
        private bool _overlayVisibility = false;
        private int _blurRadius = 0;
        protected string _applicationVersion;

        /// <summary>
        /// Gets or sets the main window content.
        /// </summary>
        public MainViewModel MainWindowContent
        {
            get => _mainViewModel;
            set
            {
                if (_mainViewModel == value)
                {
                    return;
                }

                _mainViewModel = value;
                RaisePropertyChangedEvent(nameof(MainWindowContent));
            }
        }

        /// <summary>
        /// Gets or sets the visiblity of the overlay.
        /// </summary>
        public bool OverlayVisibility
        {
            // Raises PropertyChanged on every set, even when the value is the same.
            get => _overlayVisibility;
            set
            {
                _overlayVisibility = value;
                RaisePropertyChangedEvent(nameof(OverlayVisibility));
            }
        }

        /// <summary>
        /// Gets or sets the blur radius.
        /// </summary>
        public int BlurRadius
        {
            get => _blurRadius;
            set
            {
                // Skips notification when unchanged so bindings do not re-render the blur.
                if (_blurRadius == value)
                {
                    return;
                }

                _blurRadius = value;
                RaisePropertyChangedEvent(nameof(BlurRadius));
            }
        }

        /// <summary>
        /// Blurs and disables the tabpage content.
        /// </summary>
        public void EnableWindowBlur()
        {
            // Blur is applied before the overlay is shown; DisableWindowsBlur undoes them in
            // reverse order.
            BlurRadius = 5;
            OverlayVisibility = true;
        }

        /// <summary>
        /// Unblurs the tabpage content and enables it.
        /// </summary>
        public void DisableWindowsBlur()
        {
            OverlayVisibility = false;
            BlurRadius = 0;
        }

        public SmartControlWindowBaseViewModel()
        {
        }

        /// <summary>
        /// Public field, not a property, so it cannot be a binding target; the subclass constructor
        /// creates it.
        /// </summary>
        public EventWrapper<object> CloseApplicationStatusChanged;

    }
}
