/*
 * Plain settings containers: Profile holds a three-part version number and one settings object per
 * device, each created on construction so none starts out null. SimPedalsSprint and SimHandbrakeV2
 * are flat integer records with deadzones, a maximum force and six curve points named for 0 to 100
 * in steps of 20. Throttle and clutch each have bottom and top deadzones, while brake and
 * handbrake have a bottom deadzone plus MaximumForce.
 */
using LibEvremex.Sim_Pedals_Ultimate;

namespace LibEvremex
{
    public class Profile
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        /// <summary>
        /// Spelled Pathc here; any code or serialized data that refers to this name by string must
        /// use that spelling.
        /// </summary>
        public int Pathc { get; set; }
        
        
        public SimPedalsSprint SimPedalsSprint { get; set; } = new SimPedalsSprint();
        public SimHandbrakeV2 SimHandbrakeV2 { get; set; } = new SimHandbrakeV2();
        public SimPedalsUltimate SimPedalsUltimate { get; set; } = new SimPedalsUltimate();
        
        /// <summary>
        /// Like SimPedalsUltimate, this type comes from another namespace; only the four device
        /// settings above exist on Profile.
        /// </summary>
        public SimPedalsRacecenter SimPedalsRacecenter { get; set; } = new SimPedalsRacecenter();
    }

    public class SimPedalsSprint
    {
        public int ThrottleDeadzoneBottom { get; set; }
        public int ThrottleDeadzoneTop { get; set; }
        public int ThrottleProfileZero { get; set; }
        public int ThrottleProfileTwenty { get; set; }
        public int ThrottleProfileFourty { get; set; }
        public int ThrottleProfileSixty { get; set; }
        public int ThrottleProfileEighty { get; set; }
        public int ThrottleProfileHundred { get; set; }
        public int BrakeDeadzoneBottom { get; set; }
        public int MaximumForce { get; set; }
        public int BrakeProfileZero { get; set; }
        public int BrakeProfileTwenty { get; set; }
        public int BrakeProfileFourty { get; set; }
        public int BrakeProfileSixty { get; set; }
        public int BrakeProfileEighty { get; set; }
        public int BrakeProfileHundred { get; set; }
        public int ClutchDeadzoneBottom { get; set; }
        public int ClutchDeadzoneTop { get; set; }
        public int ClutchProfileZero { get; set; }
        public int ClutchProfileTwenty { get; set; }
        public int ClutchProfileFourty { get; set; }
        public int ClutchProfileSixty { get; set; }
        public int ClutchProfileEighty { get; set; }
        public int ClutchProfileHundred { get; set; }
    }

    public class SimHandbrakeV2
    {
        public int HandBrakeDeadzoneBottom { get; set; }
        public int MaximumForce { get; set; }
        public int HandBrakeProfileZero { get; set; }
        public int HandBrakeProfileTwenty { get; set; }
        public int HandBrakeProfileFourty { get; set; }
        public int HandBrakeProfileSixty { get; set; }
        public int HandBrakeProfileEighty { get; set; }
        public int HandBrakeProfileHundred { get; set; }
    }
}
