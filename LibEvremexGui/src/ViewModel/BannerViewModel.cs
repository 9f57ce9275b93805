using System;
using System.Diagnostics;
using System.Windows.Input;

namespace LibEvremexGui.ViewModel
{
    /// <summary>
    /// Defines a Banner ViewModel which will be used in the webbanners.
    /// It provides an image and opens the link in the default browser on clicking
    /// </summary>
    public class BannerViewModel : ICommand
    {
        /// <summary>
        /// Initializes a new <see cref="BannerViewModel"/>
        /// </summary>
        /// <param name="image">an image which will be show in the <see cref="BannerViewModel"/></param>
        /// <param name="targetUri">the URI where the user will be directed</param>
        public BannerViewModel(System.Windows.Media.Imaging.BitmapImage image, Uri targetUri)
        {
            Image = image;
            TargetUri = targetUri;
        }

        public System.Windows.Media.ImageSource Image { get; }
        /// <summary>
        /// Execute hands this URI to Process.Start, which opens it with the shell's default
        /// handler. CanExecute is always true, and CanExecuteChanged is never raised.
        /// </summary>
        private Uri TargetUri { get; }

        /// <inheritdoc />
        public bool CanExecute(object? e) => true;

        /// <inheritdoc />
        public event EventHandler? CanExecuteChanged;

        /// <inheritdoc />
        public void Execute(object? e) => Process.Start(new ProcessStartInfo(TargetUri.ToString()) { UseShellExecute = true });
    }
}
