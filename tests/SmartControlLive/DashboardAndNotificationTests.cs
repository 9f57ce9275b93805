/*
 * Checks how a connected device appears on the dashboard, and whether a toast starts depending on
 * the visual notification setting. The first test registers a pedal device object under the Sprint
 * product id and starts the controller's scan. It waits for Detected on the device's status stream
 * and then reads that device's dashboard row. The second test raises notifications on the shared
 * SystemEvents instance with the visual setting off and then on, and checks by reflection whether
 * a toast thread was created.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using EvremexDevices;
using LibEvremex;
using LibEvremex.Enum;
using SmartControlLive.Model;
using SmartControlLive.ViewModel;
using USBInterface;
using Xunit;

namespace Tests.SmartControlLive
{
    /// <summary>
    /// Classes in this xUnit collection run one after another. These tests need that because they
    /// share static state: the SystemEvents instance, the HidStandIns registry and the active
    /// preset id.
    /// </summary>
    [Collection("SmartControlLive")]
    public class DashboardAndNotificationTests
    {
        [Fact]
        public void TheDashboardRowOfAConnectedDeviceReadsNormal()
        {
            var simController = new SimController();
            var dashboard = new DashboardViewModel(simController.SimPedalsSprint, simController.SimHandbrakeV2, simController.SimPedalsUltimate,
                simController.SimMagShift, simController.SimMagShiftMini, simController.SimPedalsRacecenter, simController.SimWheelOneDongle);
            // Single throws if the dashboard has no row, or more than one, with the Sprint
            // device's name.
            var sprint = dashboard.Devices.Single(d => d.DeviceName == simController.SimPedalsSprint.DeviceName);
            // Subscribed after the dashboard: the controller sets Normal while Detected is being
            // raised, and Detected reaches this subscriber after the dashboard row.
            var raised = new ConcurrentQueue<ESimDeviceStatus>();
            simController.SimPedalsSprint.DeviceStatusChanged.Subscribe(raised.Enqueue);

            // Registered before the scan starts so that the scan can find the device. The finally
            // block removes it so that later tests in the collection start without it.
            HidStandIns.Register(0x30B7, (ushort)EProductId.Sprint, new LegacyPedalDevice());
            try
            {
                simController.StartScanning();
                var watch = Stopwatch.StartNew();
                // Polls every 5 ms and fails the test after 20 s if Detected never arrives.
                while (!raised.Contains(ESimDeviceStatus.Detected))
                {
                    Assert.True(watch.ElapsedMilliseconds < 20000, "timed out");
                    Thread.Sleep(5);
                }
                Assert.Equal("Normal.", sprint.StatusText);
            }
            finally
            {
                simController.StopScanning();
                HidStandIns.Unregister(0x30B7, (ushort)EProductId.Sprint);
            }
        }

        [Fact]
        public void ANotificationSentWhileNotificationsAreOffIsNotShown()
        {
            var visualSetting = new VisualNotificationSetting { IsEnabled = false };
            // The visual setting is kept in a variable so the test can toggle the same instance
            // that UserNotification was given.
            var userNotification = new UserNotification(visualSetting, new AudioNotificationSetting { IsEnabled = false });

            // The toast is shown on a thread of its own; while notifications are off none starts.
            SystemEvents.GetInstance.SendNotification.Raise("Brakeforce set to 40 kg.");
            Assert.Null(ToastThread(userNotification.Visual));

            visualSetting.IsEnabled = true;
            SystemEvents.GetInstance.SendNotification.Raise("Brakeforce set to 40 kg.");
            // Notifications are turned off again before the check, so the assert also shows that
            // disabling does not clear a thread already created.
            visualSetting.IsEnabled = false;
            Assert.NotNull(ToastThread(userNotification.Visual));
        }

        /// <summary>
        /// Reads the private _thread field; null means no toast thread has been created on this
        /// instance.
        /// </summary>
        private static object ToastThread(VisualNotification visualNotification) =>
            typeof(VisualNotification).GetField("_thread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(visualNotification);
    }
}
