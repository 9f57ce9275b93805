/*
 * Moves a profile between the application and an XML file that the user picks in a standard file
 * dialog. Import reads a file into a new SmartControlProfile and leaves it to the caller to store
 * it. Export writes the profile's SimProfile with XmlSerializer. Both log a cancelled dialog and
 * report it as null or false.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using LibEvremex;
using NLog;
using LogManager = NLog.LogManager;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using DialogResult   = System.Windows.Forms.DialogResult;

namespace SmartControl.Profile.Models
{
    public class ProfileImportExport
    {
        /// <summary>
        /// Returns null when the dialog is cancelled. The profile name is the file name without its
        /// extension, so "Track day.xml" gives "Track day".
        /// </summary>
        public SmartControlProfile Import(SimProfileController simProfileController)
        {
            var openFileDialog = new OpenFileDialog
            {
                Title = @"Select profile file",
                Filter = @"XML files (*.xml)|*.xml|All files (*.*)|*.*"
            };

            if (openFileDialog.ShowDialog() != DialogResult.OK)
            {
                _logger.Info("Not importing profile - operation cancelled by user.");
                return null;
            }

            // There is no try block here, so any exception raised while reading or deserializing
            // the file reaches the caller.
            SimProfile loadedSimProfile   = SimProfileController.DeserializeProfileFromFile(openFileDialog.FileName);
            // An empty or null description is filled with the current local time and the source
            // path. A non-empty description is kept as it is.
            if (string.IsNullOrEmpty(loadedSimProfile.Description))
            {
                loadedSimProfile.Description = $"Imported on {DateTime.Now} from {openFileDialog.FileName}.";
            }

            return new SmartControlProfile { Name            = Path.GetFileNameWithoutExtension(openFileDialog.FileName),
                                             SimProfile      = loadedSimProfile
                                   };
        }

        /// <summary>
        /// Returns true only after the file has been fully written.
        /// </summary>
        public bool Export(SmartControlProfile smartControlProfile)
        {
            // Splits the name at characters not allowed in file names, trims the parts and joins
            // them with single spaces. Example: "Race: GT/3" becomes "Race GT 3". A name left with
            // no parts gives an empty default file name.
            string defaultFilename  = smartControlProfile.Name.Split(Path.GetInvalidFileNameChars())
                                                              .Select(filenamePart => filenamePart.Trim())
                                                              .Where(filenamePart => !string.IsNullOrEmpty(filenamePart))
                                                              .DefaultIfEmpty(string.Empty)
                                                              .Aggregate((accumulatedFilename, filenamePart) => $"{accumulatedFilename} {filenamePart}");
            // When the name yields no parts, the suggested file name is just ".xml".
            var    saveFileDialog   = new SaveFileDialog
            {
                FileName    = $"{defaultFilename}.xml",
                Filter      = @"XML files (*.xml)|*.xml|All files (*.*)|*.*"
            };

            if (saveFileDialog.ShowDialog() != DialogResult.OK)
            {
                _logger.Info("Not exporting profile {profile} - operation cancelled by user.", smartControlProfile);
                return false;
            }

            // Only InvalidOperationException is caught, which XmlSerializer.Serialize throws
            // around the real cause. Errors raised while opening the file are not caught here.
            try
            {
                var serializer = new XmlSerializer(typeof(SimProfile));
                // The using block closes the file even when serialization throws. An existing file
                // at the chosen path is overwritten.
                using (var writer = new StreamWriter(saveFileDialog.FileName))
                {
                    serializer.Serialize(writer, smartControlProfile.SimProfile);
                }

                return true;
            }
            catch (InvalidOperationException e)
            {
                // The inner exception carries the actual serialization failure, so it is the one
                // that gets logged.
                _logger.Error(e.InnerException, "Could not save profile {profile} to file {filepath}: {message}", smartControlProfile, saveFileDialog.FileName, e.InnerException?.Message);
                return false;
            }
        }
        
        /// <summary>
        /// One logger is shared by all instances of this class.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    }
}
