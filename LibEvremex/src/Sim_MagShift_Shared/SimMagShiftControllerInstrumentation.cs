/*
 * Error-logging helpers for a controller type derived from SimMagShiftControllerBase. Each method
 * writes one error entry through the inherited _logger, passing the caught exception and a fixed
 * message. The profile and command methods also pass values for the named placeholders in their
 * message templates. The values fill the placeholders in order, so arguments and placeholders must
 * stay in the same sequence.
 */
using System;
using LibEvremex.Instrumentation;

namespace LibEvremex.Sim_MagShift_Shared
{
    public class SimMagShiftControllerInstrumentation<T> : InstrumentationBase<T> where T : SimMagShiftControllerBase
    {
        public void ExceptionOccurredWhileProcessingGenericInterfaceResponseReport(Exception exception)
        {
            _logger.Error(exception, "An exception occurred while processing a generic interface response report.");
        }

        public void ExceptionOccurredWhileProcessingButtonInputReport(Exception exception)
        {
            _logger.Error(exception, "An exception occurred while processing a button input report.");
        }

        public void ExceptionOccurredWhileProcessingCommandListReport(Exception exception)
        {
            _logger.Error(exception, "An exception occurred while processing command list reports.");
        }

        public void ExceptionOccurredWhileProcessingInputSettingsReport(Exception exception)
        {
            _logger.Error(exception, "An exception occurred while processing input settings report.");
        }

        /// <summary>
        /// The Guid fills {ProfileId}, so the entry records which profile ID failed to be set.
        /// </summary>
        public void ExceptionOccuredWhileSettingProfileId(Exception exception, Guid profileId)
        {
            _logger.Error(exception, "An exception occurred while setting profile ID {ProfileId}.", profileId);
        }

        public void ExceptionOccuredWhileRequestingProfileId(Exception exception)
        {
            _logger.Error(exception, "An exception occurred while requesting the profile ID.");
        }

        public void ExceptionOccurredWhileSendingInputSettings(Exception exception)
        {
            _logger.Error(exception, "An exception occurred while sending input settings.");
        }

        /// <summary>
        /// The command fills {SimMagShiftCommand} and the value fills {Value}, in that order.
        /// </summary>
        public void ExceptionOccurredWhileSendingCommand(Exception exception, Enum.ESimMagShiftCommand simMagShiftCommand, ushort value)
        {
            _logger.Error(exception, "An exception occurred while sending command '{SimMagShiftCommand}' (value '{Value}').", simMagShiftCommand, value);
        }

        public void ExceptionOccurredWhileHandlingData(Exception exception)
        {
            _logger.Error(exception, "An exception occurred while processing a generic input report.");
        }

        /// <summary>
        /// Taking ArgumentNullException and ArgumentOutOfRangeException here, and Exception in the
        /// method below, lets callers log a missing report and a missing offset separately from any
        /// other raw-report failure.
        /// </summary>
        public void NoReportDataFoundWhileProcessingRawInputReport(ArgumentNullException argumentNullException)
        {
            _logger.Error(argumentNullException, "No report data found while processing a raw input report.");
        }

        public void RawInputReportDataOffsetElementNotFound(ArgumentOutOfRangeException argumentOutOfRangeException)
        {
            _logger.Error(argumentOutOfRangeException, "The raw input report data offset was not found in the report data while processing a raw input report.");
        }

        public void ExceptionOccurredWhileProcessingRawInputReport(Exception exception)
        {
            _logger.Error(exception, "An exception occurred while processing a raw input report.");
        }
    }
}
