using System;

namespace LibEvremex
{
	/// <summary>
	/// Exception raised whenever the profile data of file contains an unknown version.
	/// </summary>
	public class UnknownProfileVersionException : Exception
	{
		/// <summary>
		/// Gets the unknown profile version number that caused the exception.
		/// </summary>
		public String Version { get; }

		/// <summary>
		/// The version is kept as a string so that any text that cannot be parsed can still be
		/// reported as it was found.
		/// </summary>
		public UnknownProfileVersionException(String version)
			: base("Unknown profile version encountered: '" + version  +"'.")
		{
			Version = version;
		}
	}
}
