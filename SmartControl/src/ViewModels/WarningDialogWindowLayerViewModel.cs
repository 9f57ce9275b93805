namespace SmartControl.ViewModels
{
    /// <summary>
    /// A page that can lay a warning dialog (Content) over its controls: the controls are blurred
    /// and disabled while the dialog shows.
    /// </summary>
    public abstract class WarningDialogWindowLayerViewModel : ObservableObject
    {
        private int _blurRadius;
        private object _content;
        private bool _isControlsEnabled = true;
        private bool _overlayVisibility;

        /// <summary>
        /// The dialog shown over the page, for example a WarningDialogViewModel; null shows none.
        /// </summary>
        public object Content
        {
            get => _content;
            set
            {
                _content = value;
                RaisePropertyChangedEvent(nameof(Content));
            }
        }

        public bool IsControlsEnabled
        {
            get => _isControlsEnabled;
            set
            {
                _isControlsEnabled = value;
                RaisePropertyChangedEvent(nameof(IsControlsEnabled));
            }
        }

        public bool OverlayVisibility
        {
            get => _overlayVisibility;
            set
            {
                _overlayVisibility = value;
                RaisePropertyChangedEvent(nameof(OverlayVisibility));
            }
        }

        public int BlurRadius
        {
            get => _blurRadius;
            set
            {
                _blurRadius = value;
                RaisePropertyChangedEvent(nameof(BlurRadius));
            }
        }

        /// <summary>
        /// A radius of 5 goes with the overlay; DisableWindowsBlur puts the radius back to 0.
        /// </summary>
        public void EnableWindowBlur()
        {
            BlurRadius = 5;
            OverlayVisibility = true;
        }

        public void DisableWindowsBlur()
        {
            OverlayVisibility = false;
            BlurRadius = 0;
        }
    }
}
