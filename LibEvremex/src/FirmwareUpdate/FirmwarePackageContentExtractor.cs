/*
 * Pulls entries out of a password-protected zip firmware package. ExtractFileFromPackage copies
 * one named entry into a caller's stream and rewinds it; GetFirmwarePackageContent uses it to
 * deserialize Contents.xml into a FirmwarePackageContent, and GetFirmwareBinary uses it to return
 * one entry's raw bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Xml.Serialization;
using Ionic.Zip;
using LibEvremex.FirmwareUpdate.Exceptions;
using LibEvremex.FirmwareUpdate.Xml;

namespace LibEvremex.FirmwareUpdate
{
    public static class FirmwarePackageContentExtractor
    {
        private const string XmlContentsFileName = "Contents.xml";
        private const string Password = "<firmware-package-password>";

        public static FirmwarePackageContent GetFirmwarePackageContent(string firmwarePackageFilepath)
        {
            FirmwarePackageContent firmwarePackageContent;
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(FirmwarePackageContent));
            try
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // When Contents.xml cannot be extracted the stream stays empty, so Deserialize
                    // throws; that exception is printed to the console and rethrown to the caller.
                    ExtractFileFromPackage(memoryStream, firmwarePackageFilepath, XmlContentsFileName);
                    using (StreamReader reader = new StreamReader(memoryStream))
                    {
                        firmwarePackageContent = (FirmwarePackageContent)xmlSerializer.Deserialize(reader);
                    }
                }
            }
            catch(Exception e)
            {
                Console.WriteLine(e);
                throw;
            }

            return firmwarePackageContent;
        }

        public static byte[] GetFirmwareBinary(string firmwarePackageFilepath, string internalFilepath)
        {
            byte[] firmwareBytes;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // False covers a missing entry and any error while reading the zip, so each of
                // them surfaces as this one exception.
                if(!ExtractFileFromPackage(memoryStream, firmwarePackageFilepath, internalFilepath))
                {
                    throw new FailedToReadFirmwareBinaryException(firmwarePackageFilepath, internalFilepath);
                }

                firmwareBytes = memoryStream.ToArray();
            }

            return firmwareBytes;
        }

        /// <summary>
        /// Never throws: every failure returns false, and on success the stream is rewound to 0 so
        /// the caller reads it from the start.
        /// </summary>
        public static bool ExtractFileFromPackage(Stream? stream, string pathToZipFile, string fileName)
        {
            if (stream == null) { return false; }
            try
            {
                using (ZipFile zipFile = ZipFile.Read(pathToZipFile))
                {
                    zipFile.Password = Password;
                    if (!zipFile.Any(entry => entry.FileName.EndsWith(fileName))) { return false; }
                    zipFile[fileName].Extract(stream);
                    // Without this the StreamReader in GetFirmwarePackageContent would begin at
                    // the end of the written data and read nothing; ToArray in GetFirmwareBinary
                    // ignores the position.
                    stream.Position = 0;
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
