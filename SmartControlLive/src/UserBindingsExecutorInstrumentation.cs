/*
 * Holds the log calls of the bindings executor. Each method writes one message at a fixed level
 * through the inherited _logger, filling the named placeholders in order from its arguments.
 */
using LibEvremex;
using LibEvremex.Interface;
using LibEvremex.Instrumentation;

namespace SmartControlLive
{
    class UserBindingsExecutorInstrumentation : InstrumentationBase<UserBindingsExecutor>
    {
        public void ProfileOnDevicesChangedTo(string profileName)
        {
            _logger.Info("Profile on devices set to {profileName}.", profileName);
        }

        public void NotChangingProfileOnDevicesBecauseSmartControlLiveIsDisabled()
        {
            _logger.Debug("Not changing profiles on devices because SmartControl Live is disabled.");
        }

        public void SmartControlLivePresetChangedTo(string presetName)
        {
            _logger.Debug("SmartControl Live Preset changed to {presetName}.", presetName);
        }

        /// <summary>
        /// The device must not be null, since its DeviceName fills the placeholder.
        /// </summary>
        public void NotChangingBrakeforceBecauseControllerNotAvailable(IEvremexDevice controller)
        {
            _logger.Info("Not changing brakeforce on {deviceName} as device is not available.",
                          controller.DeviceName);
        }

        public void BrakeforceSet(IEvremexDevice controller, double resultingBrakeForce, string callerName)
        {
            _logger.Debug("Brakeforce on device {deviceName} set to {brakeforce}.",
                          controller.DeviceName, resultingBrakeForce);
        }

        /// <summary>
        /// The caller name fills the first placeholder and the raw value the second, matching the
        /// template order rather than the parameter order.
        /// </summary>
        public void ParsingUserBindingParameterFailed(string providedValue, string callerName)
        {
            _logger.Error("{callerName}: Parsing user binding parameter {providedValue} failed.", callerName, providedValue);
        }
    }
}
