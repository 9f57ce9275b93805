/*
 * Gathers the diagnostic messages of the Sim Wheel One controller in one class, so callers report
 * events by method name instead of formatting text. Some methods write to the inherited _logger,
 * some only to Trace, and one does both. UsbMessageRejectedByDevice decodes the header of a raw
 * report before handing it to DongleInterface.DumpRawReport.
 */
using System;
using System.Diagnostics;
using LibEvremex.Framework;
using LibEvremex.Instrumentation;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Protocol;
using LibEvremex.Sim_Wheel_One.Protocol.Common;

namespace LibEvremex.Sim_Wheel_One
{
    public class SimWheelOneControllerInstrumentation : InstrumentationBase<SimWheelOneController>
    {
        public void ExceptionOccuredWhileHandlingIncomingMessage(Exception e)
        {
            _logger.Warn(e, $"An exception occured while handling an incoming message: {e.Message}");
        }

        /// <summary>
        /// Writes to both the logger and Trace with the same message text.
        /// </summary>
        public void ExceptionOccuredWhileExecutingJoystickInputReportEventHandler(Exception e)
        {
            var message = $"An exception occured while executing joystick input report event handler: {e.Message}";
            _logger.Warn(e, message);
            Trace.WriteLine(message);
        }

        public void SwitchingProtocolVersions(EProtocolVersion version)
        {
            _logger.Debug($"Dongle is switching to protocol version {version}");
        }

        /// <summary>
        /// Prints the raw version in hex beside the version that is used in its place.
        /// </summary>
        public void UnexpectedProtocolVersionEncountered(uint version, EProtocolVersion assumed)
        {
            _logger.Warn($"Dongle is using an unknown protocol version 0x{version:X}, assuming {assumed}");
        }

        /// <summary>
        /// Reads the first three bytes, so message must hold at least three. The top bit of byte 1
        /// is masked off and only the low four bits of byte 2 are kept; e.g. 0x85 and 0x2A give
        /// group 0x05 and parameter 0x0A.
        /// </summary>
        public void UsbMessageRejectedByDevice(in byte[] message)
        {
            var reportId = (EReportId)message[0];
            var parameterGroup = (EParameterGroup)(byte)(message[1] & 0x7f);
            var parameterId = (byte)(message[2] & 0xf);
            var info = $"Rejected message ({reportId.GetDescription()} - {parameterGroup.GetDescription()}:{parameterId:X2})";
            DongleInterface.DumpRawReport(info, in message);
        }

        public void ReceivedUnknownParameter(byte parameterGroup, byte parameterId)
        {
            _logger.Warn($"Dongle sent an unknown parameter: Group=0x{parameterGroup:X2}, Id=0x{parameterId:X2}");
        }

        public void ReceivedUnknownParameterGroup(byte parameterGroup)
        {
            _logger.Warn($"Dongle sent an unknown parameter group: Group=0x{parameterGroup:X2}");
        }

        public void ProtocolStatusChanged(in EProtocolStatus status)
        {
            Trace.WriteLine($"Wheel protocol status changed: {status}");
        }

        /// <summary>
        /// Prints the runtime type behind each of the five controller interfaces; each property
        /// must be non-null here, since GetType is called on it.
        /// </summary>
        public void ProtocolVersionChanged(in SimWheelOneController controller, in EProtocolVersion version)
        {
            Trace.WriteLine($"Wheel protocol version changed: {version}");
            Trace.WriteLine($" - {typeof(IDongleGenericInterface)}: {controller.DongleGenericInterface.GetType()}");
            Trace.WriteLine($" - {typeof(ISteerConfigurationInterface)}: {controller.SteerConfigurationInterface.GetType()}");
            Trace.WriteLine($" - {typeof(IPeerManagementInterface)}: {controller.PeerManagementInterface.GetType()}");
            Trace.WriteLine($" - {typeof(ISteerGenericInterface)}: {controller.SteerGenericInterface.GetType()}");
            Trace.WriteLine($" - {typeof(ITelemetryInterface)}: {controller.TelemetryInterface.GetType()}");
        }

        public void CanNotSaveNullProfile()
        {
            Trace.WriteLine($"Not saving profile <null> to device.");
        }

        public void WheelNotReadyToSaveProfile()
        {
            Trace.WriteLine("Wheel can not save profile (is the wheel connected?)");
        }

        public void ProfileDoesNotContainValidSimWheelOneProfile(SimProfile profile)
        {
            Trace.WriteLine($"SmartControl profile {profile.Id} does not contain a profile for the Sim Wheel One.");
        }

        public void NoChangesToApply()
        {
            Trace.WriteLine("No changes reported");
        }
    }
}
