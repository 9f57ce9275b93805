/*
 * Holds the input definition that triggered a momentary profile and that profile's Guid.
 */
using System;


namespace SmartControlLive.Model.MomentaryProfiles
{
    internal class MomentaryProfile
    {
        public string InputDefinition;
        public Guid ProfileId;
    }
}
