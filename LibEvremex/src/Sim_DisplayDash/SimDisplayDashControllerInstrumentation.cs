/*
 * Logs, at warning level, exceptions that SimDisplayDashController catches while decoding incoming
 * reports or running joystick report handlers.
 */
using System;
using LibEvremex.Instrumentation;

namespace LibEvremex.Sim_DisplayDash
{
    public class SimDisplayDashControllerInstrumentation : InstrumentationBase<SimDisplayDashController>
    {
        public void ExceptionOccuredWhileHandlingIncomingMessage(Exception e) {
            // Only the exception message is logged, not its type or stack trace.
            _logger.Warn($"An exception occured while handling an incoming message: {e.Message}");
        }
  
        public void ExceptionOccuredWhileExecutingJoystickInputReportEventHandler(Exception e)
        {
            _logger.Warn($"An exception occured while executing joystick input report event handler: {e.Message}");
        }
    }
}
