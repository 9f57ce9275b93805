/*
 * Sets up the window view model with the main view model, the version strings and a new close
 * event wrapper.
 */
using LibEvremex.Framework;

namespace LibEvremexGui.ViewModel
{
    public class SmartControlWindowViewModel : SmartControlWindowBaseViewModel
    {
        public SmartControlWindowViewModel(MainViewModel mainViewModel, string applicationName, string applicationVersion)
        {
            MainWindowContent = mainViewModel;
            _applicationVersion = applicationVersion;
            // The suffix is fixed, so version "1.2.3" always becomes "1.2.3 (64-bits)".
            _aboutboxVersion = _applicationVersion + " (64-bits)";
            CloseApplicationStatusChanged = new EventWrapper<object>();
        }
    }
}
