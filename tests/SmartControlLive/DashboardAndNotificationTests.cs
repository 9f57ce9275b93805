using System.Linq;
using System.Reflection;
using LibEvremex;
using LibEvremex.Enum;
using SmartControlLive.Model;
using SmartControlLive.ViewModel;
using Xunit;

namespace Tests.SmartControlLive
{
    [Collection("SmartControlLive")]
    public class DashboardAndNotificationTests
    {
        [Fact]
        public void ADeviceStatusChangeReachesTheDashboard()
        {
            var simController = new SimController();
            var dashboard = new DashboardViewModel(simController.SimPedalsSprint, simController.SimHandbrakeV2, simController.SimPedalsUltimate,
                simController.SimMagShift, simController.SimMagShiftMini, simController.SimPedalsRacecenter, simController.SimWheelOneDongle);
            var sprint = dashboard.Devices.Single(d => d.DeviceName == simController.SimPedalsSprint.DeviceName);
            string changed = null;
            sprint.PropertyChanged += (sender, e) => changed = e.PropertyName;

            simController.SimPedalsSprint.DeviceStatusChanged.Raise(ESimDeviceStatus.Disconnected);

            Assert.Equal(ESimDeviceStatus.Disconnected, sprint.DeviceStatus);
            Assert.Equal("Disconnected.", sprint.StatusText);
            Assert.Equal(nameof(DeviceStatusViewModel.StatusText), changed);
        }

        [Fact]
        public void ANotificationSentWhileNotificationsAreOffIsNotShown()
        {
            var visualSetting = new VisualNotificationSetting { IsEnabled = false };
            var userNotification = new UserNotification(visualSetting, new AudioNotificationSetting { IsEnabled = false });

            // The toast is shown on a thread of its own; while notifications are off none starts.
            SystemEvents.GetInstance.SendNotification.Raise("Brakeforce set to 40 kg.");
            Assert.Null(ToastThread(userNotification.Visual));

            visualSetting.IsEnabled = true;
            SystemEvents.GetInstance.SendNotification.Raise("Brakeforce set to 40 kg.");
            visualSetting.IsEnabled = false;
            Assert.NotNull(ToastThread(userNotification.Visual));
        }

        private static object ToastThread(VisualNotification visualNotification) =>
            typeof(VisualNotification).GetField("_thread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(visualNotification);
    }
}
