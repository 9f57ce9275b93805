using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

namespace SmartControl.ViewModels.Framework
{
    /// <summary>
    /// ViewModel providing application window behavior that is shared between all application windows.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public interface IWindowViewModel
    {
        /// <summary>
        /// This is get-only, so a view can bind to the command but cannot replace it.
        /// </summary>
        ICommand CloseWindowCommand { get; }

        void OnWindowOpened();
        void OnWindowClosed();
    }
}
