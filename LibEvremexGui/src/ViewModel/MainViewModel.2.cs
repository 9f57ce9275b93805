/*
 * The root view model creates the window view model and passes itself in, so the two refer to each
 * other.
 */
using LibMvvm;

namespace LibEvremexGui.ViewModel
{
    public class MainViewModel : ObservableObject
    {
        public SmartControlWindowViewModel SmartControlWindowViewModel { get; set; }

        public MainViewModel(string applicationName, string applicationVersion)
        {
            SmartControlWindowViewModel = new SmartControlWindowViewModel(this, applicationName, applicationVersion);
        }
    }
}
