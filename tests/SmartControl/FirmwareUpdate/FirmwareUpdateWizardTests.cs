using System.Linq;
using SmartControl.FirmwareUpdate.ViewModel;
using Xunit;
using static SmartControl.FirmwareUpdate.ViewModel.EFirmwareUpdateStep;

namespace Tests.SmartControl.FirmwareUpdate
{
    /// <summary>
    /// The wizard's window and pages are WPF; its order rests on EFirmwareUpdateStep, as Next
    /// moves to the step plus one.
    /// </summary>
    public class FirmwareUpdateWizardTests
    {
        [Fact]
        public void NextWalksTheUpdateInOrderAndNeverReachesAFailureStep()
        {
            var step = Landing;
            var walked = Enumerable.Range(0, 7).Select(_ => step++).ToArray();

            Assert.Equal(new[] { Landing, ExtractFirmwarePackage, ReadyForUpdate, WaitForBootloader, TransmitFirmware, RebootDevice, Done }, walked);
            Assert.All(new[] { DeviceApplicationDetectionTimedOut, DeviceBootloaderDetectionTimedOut, FailedToExtractPackage, GenericError }, failure => Assert.True(failure < Landing));
        }
    }
}
