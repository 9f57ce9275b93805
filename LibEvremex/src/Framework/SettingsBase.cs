/*
 * Base for settings classes that persist themselves as XML files. Subclasses implement saving and
 * loading, while the static helpers create missing directories and wrap XmlSerializer over a
 * stream writer or reader. StreamWriter does not create folders, so the containing directory must
 * exist before SerializeToXmlFile is called.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using LibEvremex.Properties;
using static System.Environment;

namespace LibEvremex.Framework
{
    public abstract class SettingsBase
    {
        /// <summary>
        /// Built once under the machine-wide application data folder, with backslash separators.
        /// </summary>
        public static readonly string DefaultDatabasePath =
                GetFolderPath(SpecialFolder.CommonApplicationData) + @"\Evremex\Database\Evremex.db";

        public abstract void SaveSettingsToFile();
        public abstract void LoadFromDiskOrCreateFileIfNotExists();

        protected static void AssertContainingDirectoryExists(string filepath)
        {
            // An existing file implies its folder exists, so the directory check is skipped.
            if (File.Exists(filepath))
            {
                return;
            }

            AssertDirectoryExists(Path.GetDirectoryName(filepath));
        }

        protected static void AssertDirectoryExists(string directory)
        {
            // CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        protected static void SerializeToXmlFile < T >(T @object, string filepath)
        {
            // StreamWriter overwrites an existing file, and the using block closes it even when
            // serialization throws.
            using (var stream = new StreamWriter(filepath))
            {
                var serializer = new XmlSerializer(typeof(T));
                serializer.Serialize(stream, @object);
            }
        }

        protected static T DeserializeXmlFile < T >(string filepath)
        {
            using (var stream = new StreamReader(filepath))
            {
                var serializer = new XmlSerializer(typeof(T));
                // Deserialize returns object, which is cast to the same T the serializer was built
                // for.
                return (T) serializer.Deserialize(stream);
            }
        }
    }
}
