/*
 * Exposes a MagShift simulator controller to the UI. The base view model receives the controller,
 * and the constructor builds two child view models from that same controller: one for profile
 * handling, which also gets the profile controller, and one for device information.
 */
using LibEvremex.Sim_MagShift;
using LibEvremex.Framework;
using SmartControl.Common.ViewModels;
using SmartControl.Profile.Models;

namespace SmartControl.Controller_MagShift.ViewModels
{
	public class ControllerMagShiftViewModel : EvremexDeviceViewModelBase
	{
        #region Constructor

        public ControllerMagShiftViewModel(SimMagShiftController controller, SmartControlProfileController smartControlProfileController) : base(controller)
        {
            ProfileViewModel = new ProfileViewModel(controller, smartControlProfileController);
            InfoViewModel = new LegacyDeviceInfoViewModel(controller);
        }
        #endregion

        #region Properties
        public ProfileViewModel ProfileViewModel
        {
            get;
        }

        public LegacyDeviceInfoViewModel InfoViewModel
        {
            get;
        }

        #endregion
    }
}
