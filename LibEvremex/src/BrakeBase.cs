/*
 * Simulator brake device holding the brake profile it was built with.
 */
namespace LibEvremex
{
  public class BrakeBase : SimBase
  {
    public BrakeBase(BrakeProfileBase activeProfile) : base(activeProfile)
    {
      this.ActiveProfile = activeProfile;
    }

    public BrakeProfileBase ActiveProfile { get; set; }
  }
}
