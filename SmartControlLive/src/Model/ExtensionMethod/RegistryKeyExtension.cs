/*
 * Deep-copies one registry key into another: each value keeps its name, data and kind, and each
 * subkey is copied recursively.
 */
using Microsoft.Win32;

namespace SmartControlLive.Model.ExtensionMethod
{
    public static class RegistryKeyExtension
    {
        public static void CopyKeys(this RegistryKey src, RegistryKey dst)
        {
            foreach (string valueName in src.GetValueNames())
            {
                dst.SetValue(valueName, src.GetValue(valueName), src.GetValueKind(valueName));
            }

            foreach (string subKeyName in src.GetSubKeyNames())
            {
                // Each source subkey is opened read-only, the destination subkey is created or
                // opened, and both are disposed once their subtree is copied.
                using (RegistryKey srcSubKey = src.OpenSubKey(subKeyName))
                using (RegistryKey dstSubKey = dst.CreateSubKey(subKeyName))
                {
                    srcSubKey.CopyKeys(dstSubKey);
                }
            }
        }
    }
}
