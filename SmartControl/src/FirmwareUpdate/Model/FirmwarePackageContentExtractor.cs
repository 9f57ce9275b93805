/*
 * Reads entries from the password-protected firmware package zip at PathToZipFile, which must be
 * set before either public method is called. GetFirmwarePackageContent deserializes Contents.xml
 * into FirmwarePackageContent, and GetFirmwareBinary returns another named entry as bytes. Each
 * call reopens the archive and buffers the entry in a MemoryStream.
 */
using Ionic.Zip;
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace SmartControl.FirmwareUpdate.Model
{
    public class FirmwarePackageContentExtractor
    {
        private const string XML_CONTENTS_FILE_NAME = "Contents.xml";
        /// <summary>
        /// Set on the archive before extraction so that encrypted entries can be read.
        /// </summary>
        private const string PASSWORD = "<FIRMWARE_PACKAGE_PASSWORD>";

        public string PathToZipFile { get; set; }

        public FirmwarePackageContent GetFirmwarePackageContent()
        {
            FirmwarePackageContent firmwarePackageContent = null;

            var firmwareContentSerializer = new XmlSerializer(typeof(FirmwarePackageContent));
            // If Contents.xml is missing or the read fails, the stream is empty and Deserialize
            // throws.
            using (var reader = new StreamReader(ReadDataFromZipFile(PathToZipFile, XML_CONTENTS_FILE_NAME)))
            {
                firmwarePackageContent = (FirmwarePackageContent)firmwareContentSerializer.Deserialize(reader);
            }

            return firmwarePackageContent;
        }

        public byte[] GetFirmwareBinary(string pathToBinaryFile)
        {
            // An empty array when the entry is absent or extraction fails.
            return ReadDataFromZipFile(PathToZipFile, pathToBinaryFile).ToArray();
        }

        private MemoryStream ReadDataFromZipFile(string pathToZipFile, string fileName)
        {
            MemoryStream memory = new MemoryStream();
            try
            {
                using (ZipFile zip = ZipFile.Read(pathToZipFile))
                {
                    zip.Password = PASSWORD;
                    if(zip.Any(entry => entry.FileName.EndsWith(fileName)))
                    {
                        ZipEntry entry = zip[fileName];
                        entry.Extract(memory);
                        // Rewinds so that readers start at the first extracted byte.
                        memory.Position = 0;
                    }
                }
            }
            catch(Exception x)
            {
                // Errors go only to the console, and the caller gets whatever the stream holds,
                // possibly nothing.
                Console.WriteLine(x.Message);
            }
            return memory;
        }
    }
}
