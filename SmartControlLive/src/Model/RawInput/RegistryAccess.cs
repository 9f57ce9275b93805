/*
 * Reads Windows device data under HKEY_LOCAL_MACHINE: the Enum key for a device path, and the
 * Class name for a class Guid.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;


namespace SmartControlLive.Model.RawInput
{
    [ExcludeFromCodeCoverage]
    internal static class RegistryAccess
    {
        internal static RegistryKey GetDeviceKey( string device )
        {
            // Substring(4) drops a four-character prefix, and the next three '#'-separated parts
            // form the Enum path; fewer than three parts throws.
            string[] splitDevice = device.Substring( 4 ).Split( '#' );
            string vid = splitDevice[ 0 ];
            string pid = splitDevice[ 1 ];
            string instid = splitDevice[ 2 ];

            string key = $@"System\CurrentControlSet\Enum\{vid}\{pid}\{instid}";
            return Registry.LocalMachine.OpenSubKey( key );
        }

        internal static string GetClassType( string classGuid )
        {
            string key = @"SYSTEM\CurrentControlSet\Control\Class\" + classGuid;
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey( key );

            // A missing key gives an empty string, but a key without a Class value gives null.
            return regKey == null ? string.Empty : ( string )regKey.GetValue( "Class" );
        }
    }
}
