/*
 * Exercises DatabaseAccess against the test database, which the constructor readies through
 * TestDatabase.EnsureInitialized before every test, since xUnit builds a new instance per test.
 * The first test checks that the seeded smart-control profiles load into a SimProfileController
 * and that the seeded "Default" live profile has its keyboard bindings. The other two take a saved
 * profile and a live profile through create, rename, read and delete, each time reading the result
 * back through DatabaseAccess rather than trusting the object passed in.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using LibEvremex;
using LibEvremex.Database;
using LibEvremex.Database.Model;
using Xunit;

namespace Tests.LibEvremex
{
    public class DatabaseAccessTests
    {
        public DatabaseAccessTests() => TestDatabase.EnsureInitialized();

        [Fact]
        public void SeededProfilesAreStoredAsReadableSimProfiles()
        {
            // The names come back as id-to-name pairs: Value holds the name and Key the id used by
            // every other call.
            var names = DatabaseAccess.GetSmartControlProfileNames();
            foreach (var seed in new[] { "Default", "Rain", "HeavyBrake", "LightBrake" })
            {
                // First throws when a seed name is absent, so each of the four names must exist.
                var id = names.First(n => n.Value == seed).Key;
                var controller = new SimProfileController();
                controller.LoadProfileFromDatabaseToLoadedProfile(id);
                Assert.Equal(id, controller.LoadedProfile.Id);
                // Comparing with a fresh SimProfile asserts that the seeds keep the default wheel
                // settings.
                Assert.Equal(new SimProfile().SimWheelOne, controller.LoadedProfile.SimWheelOne);
            }
            // Single fails unless exactly one live profile is named "Default"; that profile must
            // have exactly 4 keyboard bindings.
            var preset = DatabaseAccess.LoadSmartcontrolLiveProfiles().Single(p => p.Name == "Default");
            Assert.Equal(4, DatabaseAccess.LoadKeyboardBinding(preset.Id.Value).Count);
        }

        [Fact]
        public void SmartControlProfileIsSavedUpdatedReadAndDeleted()
        {
            var profile = new SimProfile { Description = "wet track" };
            // The profile is stored as XML text, so the later Contains checks search the raw
            // stored string.
            DatabaseAccess.SaveSmartControlProfile("Wet", Serialize(profile));
            var id = DatabaseAccess.GetSmartControlProfileNames().Single(n => n.Value == "Wet").Key;
            Assert.Contains("wet track", DatabaseAccess.ReadSmartControlProfile(id));

            DatabaseAccess.UpdateSmartControlProfile(id, "Wet2", Serialize(new SimProfile { Description = "drying" }));
            Assert.Equal("Wet2", DatabaseAccess.GetSmartControlProfileNameFromId(id));
            Assert.Contains("drying", DatabaseAccess.ReadSmartControlProfile(id));

            DatabaseAccess.DeleteSmartControlProfile(id);
            // After deletion, reading is asserted to give an empty string rather than throw.
            Assert.Equal(string.Empty, DatabaseAccess.ReadSmartControlProfile(id));
            Assert.False(DatabaseAccess.ProfileIdExists(id));
        }

        [Fact]
        public void SmartControlLiveProfileIsCreatedUpdatedAndDeleted()
        {
            DatabaseAccess.CreateSmartControlLiveProfile(new SmartControlLiveProfile { Name = "Race", FirstKey = "LSHIFT", SecondKey = "R" });
            var created = DatabaseAccess.LoadSmartcontrolLiveProfiles().Single(p => p.Name == "Race");

            // Only the name changes, so the FirstKey check below shows that the update keeps
            // fields it was not asked to change.
            created.Name = "Qualifying";
            DatabaseAccess.UpdateSmartcontrolLiveProfile(created);
            var updated = DatabaseAccess.LoadSmartcontrolLiveProfiles().Single(p => p.Id == created.Id);
            Assert.Equal("Qualifying", updated.Name);
            Assert.Equal("LSHIFT", updated.FirstKey);

            DatabaseAccess.DeleteSmartcontrolLiveProfile(updated);
            Assert.DoesNotContain(DatabaseAccess.LoadSmartcontrolLiveProfiles(), p => p.Id == created.Id);
        }

        private static string Serialize(SimProfile profile)
        {
            using var writer = new StringWriter();
            new XmlSerializer(typeof(SimProfile)).Serialize(writer, profile);
            return writer.ToString();
        }
    }
}
