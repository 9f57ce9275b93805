using LibEvremex.Sim_Wheel_One;
using SmartControl.Common.ViewModels;
using SmartControl.Controller_Wheel_One.ViewModels.Components;
using SmartControl.Profile.Models;

namespace SmartControl.Controller_Wheel_One.ViewModels
{
    /// <summary>
    /// The Wheel One tab: the profile page, the pairing page and the information page, which all
    /// show the one battery view model of the wheel reached through the dongle.
    /// </summary>
    public class ControllerWheelOneViewModel : EvremexDeviceViewModelBase
    {
        public ControllerWheelOneViewModel(
            SimWheelOneDongleController dongleController,
            SimWheelOneWheelController wheelController,
            SmartControlProfileController smartControlProfileController) : base(dongleController)
        {
            BatteryViewModel = new BatteryViewModel(dongleController.SteerGenericInterface.BatteryInfo);
            ProfileViewModel = new ProfileViewModel(dongleController, smartControlProfileController);
            PeerManagementViewModel = new PeerManagementViewModel(dongleController, BatteryViewModel);
            InfoViewModel = new InfoViewModel(dongleController, wheelController, BatteryViewModel);
        }

        public BatteryViewModel BatteryViewModel { get; }
        public ProfileViewModel ProfileViewModel { get; }
        public PeerManagementViewModel PeerManagementViewModel { get; }
        public InfoViewModel InfoViewModel { get; }
    }
}
