/*
 * Round-trips a SimProfile through XML and checks that
 * SimProfileController.DeserializeProfileFromFile reads it back equal. It also checks that the
 * reader refuses a document whose root is not a profile, and one whose version it does not accept.
 * xUnit builds a new instance for each test, so every test gets its own temp file from the field
 * initializer, and Dispose deletes it.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using LibEvremex;
using Xunit;

namespace Tests.LibEvremex
{
    public class SimProfileFileTests : IDisposable
    {
        private readonly string _file = Path.GetTempFileName();

        public void Dispose() => File.Delete(_file);

        [Fact]
        public void ProfileWrittenToXmlIsReadBackEqual()
        {
            var profile = new SimProfile { Description = "endurance" };
            profile.SimPedalsSprint.BrakeProfile.DeadzoneBottomPercentage = 7;
            profile.SimHandbrakeV2.HandbrakeProfile.SixtyPercentage = 42;
            using (var writer = new StreamWriter(_file))
            {
                // The file is written with a plain XmlSerializer for SimProfile, so the reader
                // must accept that serializer's default layout.
                new XmlSerializer(typeof(SimProfile)).Serialize(writer, profile);
            }

            var read = SimProfileController.DeserializeProfileFromFile(_file);

            Assert.Equal(profile, read);
            // The nested value is checked on its own, so the test still fails if SimProfile
            // equality overlooked the brake profile.
            Assert.Equal(7, read.SimPedalsSprint.BrakeProfile.DeadzoneBottomPercentage);
        }

        [Fact]
        public void FileThatIsNoProfileIsRefused()
        {
            // This is well-formed XML, but its root is Settings rather than a profile, so it must
            // raise the profile-specific exception and not a version error.
            File.WriteAllText(_file, "<?xml version=\"1.0\"?><Settings><Name>x</Name></Settings>");
            Assert.Throws<FileDoesNotContainSmartControlProfile>(() => SimProfileController.DeserializeProfileFromFile(_file));
        }

        [Fact]
        public void ProfileOfUnknownVersionIsRefused()
        {
            // The root and version elements have the profile's shape, but major version 9 must be
            // rejected as unknown.
            File.WriteAllText(_file, "<?xml version=\"1.0\"?><Profile><Major>9</Major><Minor>0</Minor><Patch>0</Patch></Profile>");
            Assert.Throws<UnknownProfileVersionException>(() => SimProfileController.DeserializeProfileFromFile(_file));
        }
    }
}
