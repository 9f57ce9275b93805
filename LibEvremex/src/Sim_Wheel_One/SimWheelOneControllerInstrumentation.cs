/*
 * Groups the log and trace output of the Sim Wheel One controllers: exceptions and
 * protocol-version events go to the inherited _logger at Warn or Debug level, rejected USB
 * messages are decoded by their header and dumped raw, and profile-saving problems go to Trace.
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
    public class SimWheelOneControllerInstrumentation : InstrumentationBase<SimWheelOneDongleController>
    {
        public void ExceptionOccuredWhileHandlingIncomingMessage(Exception e)
        {
            _logger.Warn("An exception occured while handling an incoming message: " + e.Message);
        }

        public void ExceptionOccuredWhileExecutingJoystickInputReportEventHandler(Exception e)
        {
            _logger.Warn("An exception occured while executing joystick input report event handler: " + e.Message);
        }

        public void SwitchingProtocolVersions(EProtocolVersion version)
        {
            _logger.Debug($"Dongle is switching to protocol version {version.ToString()}");
        }

        /// <summary>
        /// Prints the raw version in hex next to the fallback version the caller chose.
        /// </summary>
        public void UnexpectedProtocolVersionEncountered(uint version, EProtocolVersion assumed)
        {
            _logger.Warn($"Dongle is using an unknown protocol version 0x{version:X}, assuming {assumed}");
        }

        public void UsbMessageRejectedByDevice(in byte[] message)
        {
                // Needs at least three bytes: report id from byte 0, parameter group from the low
                // 7 bits of byte 1, profile id from the low 4 bits of byte 2; e.g. bytes 0x85 and
                // 0x23 give group 0x05 and profile 3.
                var reportID = (EReportId) message[0];
                var parameterGroup = (EParameterGroup) ((byte) message[1] & 0x7F);
                var profileId = (byte) ((byte) message[2] & 0x0F);

                // Profile id is printed as two hex digits, e.g. 03.
                var prefix = $"Rejected message ({reportID.GetDescription()} - {parameterGroup.GetDescription()}:{profileId:X2})";
                ReportHelpers.DumpRawReport(prefix, message);
        }
        
        public void CanNotSaveNullProfile()
        {
            Trace.WriteLine("Not saving profile <null> to device.");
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
