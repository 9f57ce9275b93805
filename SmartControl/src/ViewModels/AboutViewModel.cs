using System.Windows.Input;
using LibEvremexGui.View.License;
using LibEvremexGui.ViewModel;
using SmartControl.Models;

namespace SmartControl.ViewModels
{
    /// <summary>
    /// The About tab: the version, the licence window and the settings of SmartControl.
    /// </summary>
    public class AboutViewModel : ObservableObject
    {
        private readonly Settings _settings;

        public AboutViewModel(Settings settings)
        {
            _settings = settings;
        }

        public string Version => SmartControlWindowBaseViewModel.AboutboxVersion;

        public ICommand ShowLicenseCommand => new DelegateCommand(() => new LicenseWindow().ShowDialog());

        /// <summary>
        /// Written to the settings file on every change.
        /// </summary>
        public bool AutomaticallyActivateConnectedDeviceTab
        {
            get => _settings.SmartControl.AutomaticallyActivateConnectedDeviceTab;
            set
            {
                _settings.SmartControl.AutomaticallyActivateConnectedDeviceTab = value;
                _settings.SaveSettingsToFile();
                RaisePropertyChangedEvent(nameof(AutomaticallyActivateConnectedDeviceTab));
            }
        }
    }
}
