namespace LibEvremex.Sim_Wheel_One.Models
{
	/// <summary>
	/// A PreRelease of 0 or below is left out of the text, so (1,2,3,0) gives "1.2.3".
	/// </summary>
	public class Version
	{
		public Version(int major, int minor, int patch, int preRelease)
		{
			Major = major;
			Minor = minor;
			Patch = patch;
			PreRelease = preRelease;
		}

		public int Major      { get; }
		public int Minor      { get; }
		public int Patch      { get; }
		public int PreRelease { get; }

		public override string ToString()
		{
			return PreRelease > 0 ? $"{Major}.{Minor}.{Patch}.{PreRelease}" : $"{Major}.{Minor}.{Patch}";
		}
	}
}
