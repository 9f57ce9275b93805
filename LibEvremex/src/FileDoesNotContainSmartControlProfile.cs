using System;

namespace LibEvremex
{
	/// <summary>
	/// Thrown when an attempt is made to open a file, indicated as a SmartControl profile,
	/// which does not contain profile data.
	/// </summary>
	public class FileDoesNotContainSmartControlProfile : Exception
	{
		/// <summary>
		/// Gets the file path that triggered the exception
		/// </summary>
		public String Filepath { get; }

		/// <summary>
		/// Unlike FileDoesNotContainValidProfileException, this exception has no expected version,
		/// because the file holds no profile data at all.
		/// </summary>
		public FileDoesNotContainSmartControlProfile(String filepath)
			: base("The file '" + filepath + "' does not contain a SmartControl profile.")
		{
			Filepath = filepath;

		}
	}
}
