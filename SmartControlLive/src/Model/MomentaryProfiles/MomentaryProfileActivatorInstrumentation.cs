/*
 * Wraps the logger inherited from InstrumentationBase with one method per outcome of
 * MomentaryProfileActivator, giving each rejected input, activation and restore a fixed message
 * template. Routine rejections log at Trace, while activations and restores log at Debug. A
 * missing profile logs at Warn, and a missing snapshot logs at Error. Values go to named
 * placeholders as arguments rather than being formatted into the string.
 */
using System;
using LibEvremex.Instrumentation;


namespace SmartControlLive.Model.MomentaryProfiles
{
    internal class MomentaryProfileActivatorInstrumentation : InstrumentationBase<MomentaryProfileActivator>
    {
        public void NoMomentaryProfileActivationBindingForInputDefinition( string inputDefinition )
        {
            _logger.Trace("No momentary profile activation binding for input definition {InputDefinition}.", inputDefinition );
        }

        /// <summary>
        /// Receives the interval constant, so the message states the required gap rather than the
        /// measured one.
        /// </summary>
        public void TooManyConsecutiveWriteAttempts( long writeIntervalMs )
        {
            _logger.Trace( "There need to be at least {WriteIntervalMs} milliseconds between writes.", writeIntervalMs );
        }

        public void InputReleasedButNoMomentaryProfileActivated( string inputDefinition )
        {
            _logger.Trace( "Input {InputDefinition} was released but no momentary profile was activated.", inputDefinition );
        }

        public void ReleasedInputDefinitionDoesNotMatchActiveBinding( string inputDefinition )
        {
            _logger.Trace( "Input {InputDefinition} was released but this input is not associated with the currently activated momentary profile.", inputDefinition );
        }

        public void ActivatingMomentaryProfile( Guid profileId )
        {
            _logger.Debug( "Activating momentary profile {ProfileId}.", profileId );
        }

        public void RestoringSnapshottedProfiles()
        {
            _logger.Debug( "Restoring snapshotted profiles." );
        }

        public void NoValidMomentaryProfileSelected()
        {
            _logger.Warn( "No valid momentary profile selected." );
        }

        public void AttemptedToRestoreWithoutValidSnapshot()
        {
            _logger.Error( "Attempted to restore a snapshot but no valid snapshot was found." );
        }
    }
}
