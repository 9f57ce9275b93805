/*
 * Binds a brake profile to a SimBase device, keeping it as the replaceable active profile.
 */
namespace LibEvremex
{
    public class BrakeBase : SimBase
    {
        public BrakeBase(BrakeProfileBase activeProfile) : base(activeProfile)
        {
            ActiveProfile = activeProfile;
        }

        public BrakeProfileBase ActiveProfile { get; set; }
    }
}
