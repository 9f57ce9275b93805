/*
 * Holds writable version numbers that XmlSerializer can persist; Version formats them, e.g. 1.2.0.
 */
using System;
using System.Xml.Serialization;

namespace LibEvremex
{
	[Serializable]
	[XmlType(TypeName = "Profile")]
	public class SimProfileBase
	{
		public int Major = 1;
		public int Minor = 2;
		public int Patch;

		[XmlIgnore]
		public string Version => $"{Major}.{Minor}.{Patch}";
	}
}
