using System;

namespace LibEvremex.Sim_Wheel_One.Models;

/// <summary>
/// Version with an optional fourth component.
/// </summary>
public class Version
{
    #region Properties

    public int Major { get; }
    public int Minor { get; }

    public int Patch { get; }

    public int PreRelease { get; }

    #endregion
    #region Methods

    public Version(int major, int minor, int patch, int preRelease)
    {
        Major = major;
        Minor = minor;
        Patch = patch;
        PreRelease = preRelease;
    }
    public override String ToString()
    {
        var preRelease = PreRelease >= 0 ? String.Format(".{0}", PreRelease) : String.Empty;
        return String.Format("{0}.{1}.{2}{3}", Major, Minor, Patch, preRelease);
    }

    #endregion
}
