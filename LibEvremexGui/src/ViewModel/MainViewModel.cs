using LibMvvm;

namespace LibEvremexGui.ViewModel
{
    /// <summary>
    /// Defines a Main ViewModel, holding a <see cref="SmartControlWindowViewModel"/>
    /// </summary>
    public class MainViewModel : ObservableObject
    {
        /// <inheritdoc/>
        public MainViewModel() => SmartControlWindowViewModel = new SmartControlWindowViewModel(this);

        /// <summary>
        /// Gets or sets the ViewModel which is holding the main windows default information
        /// </summary>
        public SmartControlWindowViewModel SmartControlWindowViewModel { get; set; }
    }
}
