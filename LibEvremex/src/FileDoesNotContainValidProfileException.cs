using System;

namespace LibEvremex
{
	/// <summary>
	/// Exception raised when a file, read as a SmartControl profile,
	/// does not contain valid profile data.
	/// </summary>
	public class FileDoesNotContainValidProfileException : Exception
	{
		/// <summary>
		/// Gets the file path that caused the exception
		/// </summary>
		public String Filepath { get; }

		/// <summary>
		/// Gets the expected profile version
		/// </summary>
		public String ExpectedVersion { get; }

		/// <summary>
		/// The path and version are put into the message text unchanged. A null argument shows up
		/// as empty quotes in the message and stays null in the property.
		/// </summary>
		public FileDoesNotContainValidProfileException(String filepath, String expectedVersion)
			: base("The file '" + filepath + "' does not contain a valid SmartControl profile (expected version '" + expectedVersion + "')")
		{
			Filepath = filepath;
			ExpectedVersion = expectedVersion;
		}
	}
}
