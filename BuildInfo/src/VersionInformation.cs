/*
 * Composes one display string from build constants, appending a release-candidate tag and debug
 * marker only when set.
 */
namespace BuildInfo
{
    public static class VersionInformation
    {
        public const string Copyright = "Copyright © 2026";
        public const string AssemblyVersion = "26.11.1";
        public const int ReleaseCandidate = 0;
        public const string Company = "Northwind Systems Ltd";
        public const string Platform = "x64";
        public const bool Debug = false;

        private static string GenerateApplicationVersion()
        {
            // With ReleaseCandidate 0 and Debug false, both optional parts are empty, so only the
            // platform suffix follows the version.
            return "Version " + AssemblyVersion + (ReleaseCandidate > 0 ? $" RC{ReleaseCandidate}" : string.Empty) + (Debug ? " (Debug)" : string.Empty)  + $" ({Platform})";
        }

        /// <summary>
        /// Built once when the class initializes.
        /// </summary>
        public static readonly string FullApplicationVersion = GenerateApplicationVersion();
    }
}
