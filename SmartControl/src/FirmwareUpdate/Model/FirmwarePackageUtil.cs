/*
 * Helpers for firmware package (.heu) files: finding the package shipped beside the executing
 * assembly, letting the user pick one, and reporting a package that has no firmware for a device,
 * with an exception type for that case. The user-facing methods raise
 * BlurSmartControlWindowRequest with true before showing modal UI and with false once it closes,
 * so the main window is blurred while the dialog is open. They show dialogs, so they must be
 * called where modal UI can be shown.
 */
using LibEvremex.Interface;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace SmartControl.FirmwareUpdate.Model
{
    public class FirmwarePackageDoesNotContainFirmwareForDeviceException : ArgumentException
    {
        /// <summary>
        /// The message includes the package path and device.DeviceName, so device must not be null.
        /// </summary>
        public FirmwarePackageDoesNotContainFirmwareForDeviceException(string filepath, IDeviceInformation device) : base($"Firmware package '{filepath}' does not contain valid firmware for device '{device.DeviceName}'")
        {
        }
    }

    public static class FirmwarePackageUtil
    {
        /// <summary>
        /// The package installed with the program: the last *.heu file, by name, in the Firmware
        /// folder next to the assembly. Null when that folder holds none.
        /// </summary>
        public static string TryGetDefaultFirmwarePackage()
        {
            var exeLocation = Assembly.GetExecutingAssembly().Location;
            var firmwareFolder = Path.Combine(Path.GetDirectoryName(exeLocation), "Firmware");

            // Paths are sorted as text, not as numbers, so among pkg_1.heu, pkg_10.heu and
            // pkg_2.heu the last, and the one returned, is pkg_2.heu.
            return Directory.Exists(firmwareFolder) ? Directory.GetFiles(firmwareFolder, "*.heu").OrderBy(file => file).LastOrDefault() : null;
        }

        public static string AskUserForFirmwarePackageFilepath()
        {
            ApplicationEvents.Instance.BlurSmartControlWindowRequest.Raise(true);

            var exeLocation = Assembly.GetExecutingAssembly().Location;
            var firmwareFolder = Path.Combine(Path.GetDirectoryName(exeLocation), "Firmware");
            var userFolder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
		    
            // Opens in the Firmware folder when it exists, and otherwise in the user's profile
            // folder.
            var openFileDialog = new OpenFileDialog
		    {
			    Title = "Select Evremex Firmware Package",
			    Filter = "HEU files (*.heu)|*.heu|All files (*.*)|*.*",
                InitialDirectory = Directory.Exists(firmwareFolder) ? firmwareFolder : userFolder
            };

            var dialogResult = openFileDialog.ShowDialog();

			ApplicationEvents.Instance.BlurSmartControlWindowRequest.Raise(false);

            // Null when the user cancels or closes the dialog.
            return dialogResult == DialogResult.OK ? openFileDialog.FileName : null;
        }

        public static void ShowFirmwareNotFoundInPackageErrorMessage(IDeviceInformation device)
        {
            ApplicationEvents.Instance.BlurSmartControlWindowRequest.Raise(true);

            System.Windows.MessageBox.Show("The selected firmware package does not contain firmware for your Evremex " + device.DeviceName + ".",
                        "Evremex " + device.DeviceName + ": Invalid Firmware package", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);

            ApplicationEvents.Instance.BlurSmartControlWindowRequest.Raise(false);
        }

    }
}
