/*
 * Reads saved sim device profiles into SimProfile objects, either from XML files or from the
 * profile database, and holds an active profile and the most recently loaded one. A file is parsed
 * twice: first as SimProfileBase only to read its Version, then as the type that version names.
 * Files of version 1.0.0 are read as Profile and copied field by field into a new SimProfile by
 * Upcast. Files of versions 1.1.0 and 1.2.0 are read as SimProfile directly. A database load
 * replaces LoadedProfile only when a non-empty XML string deserializes without error.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using LibEvremex.Database;
using LibEvremex.Framework;
using LibEvremex.Sim_MagShift;
using LibEvremex.Sim_MagShift_Mini;
using LibEvremex.Sim_Pedals_Racecenter;
using LibEvremex.Sim_Pedals_Sprint;
using LibEvremex.Sim_Pedals_Ultimate;
using LibEvremex.Sim_Wheel_One;

namespace LibEvremex
{
    /// <summary>
    /// Holds two separate profile instances; file loading is static and returns a new SimProfile
    /// without touching either of them.
    /// </summary>
    public class SimProfileController
    {
        /// <summary>
        /// Get-only, so this reference never changes after construction; only the members of the
        /// object it points to can.
        /// </summary>
        public SimProfile ActiveProfile { get; } = new SimProfile();
        /// <summary>
        /// Starts as an empty SimProfile, so it is not null before the first load; each successful
        /// database read replaces it.
        /// </summary>
        public SimProfile LoadedProfile { get; private set; } = new SimProfile();

        /// <summary>
        /// Returns default(T), which is null for these profile classes, when the XML does not fit
        /// T; each call in DeserializeProfileFromFile turns that null into a profile exception.
        /// </summary>
        private static T DeserializeXmlFile<T>(string filepath)
        {
            try
            {
                T rc;
                // Only InvalidOperationException is caught below, which is what XmlSerializer
                // wraps parse and type mismatch errors in; a missing or unreadable file throws
                // from this StreamReader and reaches the caller unchanged.
                using (var reader = new StreamReader(filepath))
                {
                    var xmlSerializer = new XmlSerializer(typeof(T));
                    rc = (T) xmlSerializer.Deserialize(reader);
                }

                return rc;
            }
            catch (InvalidOperationException)
            {
                // Reached when the XML is malformed or its root element does not fit T.
                return default(T);
            }
        }

        /// <summary>
        /// Throws FileDoesNotContainSmartControlProfile when the file is not a profile at all,
        /// FileDoesNotContainValidProfileException when the version is known but the body does not
        /// parse as that version's type, and UnknownProfileVersionException for any other version
        /// string.
        /// </summary>
        public static SimProfile DeserializeProfileFromFile(string filepath)
        {
            // Only the Version of this first read is used; it picks the type for the second read
            // of the same file.
            var baseProfile = DeserializeXmlFile<SimProfileBase>(filepath);
            if (baseProfile == null)
                throw new FileDoesNotContainSmartControlProfile(filepath);
            
            // A null Version matches no case and falls to default, so it also ends as
            // UnknownProfileVersionException.
            switch (baseProfile.Version)
            {
                // Converted through Upcast, so every accepted version reaches the caller as a
                // SimProfile.
                case "1.0.0":
                    // The throw expression keeps a null result from reaching Upcast, which
                    // dereferences source without a check.
                    var profile = DeserializeXmlFile<Profile>(filepath) ?? throw new FileDoesNotContainValidProfileException(filepath, baseProfile.Version);
                    return Upcast(profile);
                // Both versions are read as SimProfile; a file marked 1.2.0, for example, takes
                // the same path as 1.1.0.
                case "1.1.0":
                case "1.2.0":
                    var simProfile = DeserializeXmlFile<SimProfile>(filepath);
                    if (simProfile == null)
                        throw new FileDoesNotContainValidProfileException(filepath, baseProfile.Version);
                    return simProfile;
                default:
                    // A file with Version "2.0.0", for example, lands here even if its body would
                    // parse as SimProfile.
                    throw new UnknownProfileVersionException(baseProfile.Version);
            }
        }
        
        /// <summary>
        /// Reads the profile XML stored under profileId into LoadedProfile. An empty or null string
        /// returns early, and any exception is only printed to the console; in both cases
        /// LoadedProfile keeps its previous value, and the method returns nothing that tells the
        /// two apart.
        /// </summary>
        public void LoadProfileFromDatabaseToLoadedProfile(Guid profileId)
        {
            try
            {
                // Unlike file loading, no version check happens here: the stored XML is read
                // directly as SimProfile.
                var serializer = new XmlSerializer(typeof(SimProfile));
                var profilePackedXml = DatabaseAccess.ReadSmartControlProfile(profileId);
                
                if (string.IsNullOrEmpty(profilePackedXml))
                    return;
                
                using (var reader = new StringReader(profilePackedXml))
                {
                    // If Deserialize throws, this assignment never runs, so LoadedProfile is not
                    // replaced by a partial result.
                    LoadedProfile = (SimProfile)serializer.Deserialize(reader);
                    // The database key overrides whatever Id the XML carried, so the loaded
                    // profile refers to the profileId it was read under.
                    LoadedProfile.Id = profileId;
                }
            }
            catch (Exception e)
            {
                // Catches every exception, including those from DatabaseAccess, and prints only
                // its message without rethrowing.
                Console.WriteLine("Error: " + e.Message);
            }
        }

        /// <summary>
        /// Copies a version 1.0.0 Profile into a new SimProfile for the Sprint, Ultimate and
        /// Racecenter pedal sets and the V2 handbrake. The nested initializers have no new, so they
        /// assign into the objects their getters return; if any of those were null this would throw
        /// NullReferenceException. Anything not set here keeps its SimProfile default.
        /// </summary>
        private static SimProfile Upcast(Profile? source)
        {
            // Brake and handbrake curves get no top deadzone but take MaximumForce as
            // MaximumCalibratedForceInKilogram, while throttle and clutch get both deadzones. For
            // example, a Sprint ThrottleDeadzoneBottom of 5 becomes
            // SimPedalsSprint.ThrottleProfile.DeadzoneBottomPercentage 5.
            return new SimProfile
            {
                SimPedalsSprint =
                {
                    ThrottleProfile =
                    {
                        DeadzoneBottomPercentage = source.SimPedalsSprint.ThrottleDeadzoneBottom,
                        DeadzoneTopPercentage = source.SimPedalsSprint.ThrottleDeadzoneTop,
                        ZeroPercentage = source.SimPedalsSprint.ThrottleProfileZero,
                        TwentyPercentage = source.SimPedalsSprint.ThrottleProfileTwenty,
                        FourtyPercentage = source.SimPedalsSprint.ThrottleProfileFourty,
                        SixtyPercentage = source.SimPedalsSprint.ThrottleProfileSixty,
                        EightyPercentage = source.SimPedalsSprint.ThrottleProfileEighty,
                        HundredPercentage = source.SimPedalsSprint.ThrottleProfileHundred
                    },
                    BrakeProfile =
                    {
                        DeadzoneBottomPercentage = source.SimPedalsSprint.BrakeDeadzoneBottom,
                        ZeroPercentage = source.SimPedalsSprint.BrakeProfileZero,
                        TwentyPercentage = source.SimPedalsSprint.BrakeProfileTwenty,
                        FourtyPercentage = source.SimPedalsSprint.BrakeProfileFourty,
                        SixtyPercentage = source.SimPedalsSprint.BrakeProfileSixty,
                        EightyPercentage = source.SimPedalsSprint.BrakeProfileEighty,
                        HundredPercentage = source.SimPedalsSprint.BrakeProfileHundred,
                        MaximumCalibratedForceInKilogram = source.SimPedalsSprint.MaximumForce
                    },
                    ClutchProfile =
                    {
                        DeadzoneBottomPercentage = source.SimPedalsSprint.ClutchDeadzoneBottom,
                        DeadzoneTopPercentage = source.SimPedalsSprint.ClutchDeadzoneTop,
                        ZeroPercentage = source.SimPedalsSprint.ClutchProfileZero,
                        TwentyPercentage = source.SimPedalsSprint.ClutchProfileTwenty,
                        FourtyPercentage = source.SimPedalsSprint.ClutchProfileFourty,
                        SixtyPercentage = source.SimPedalsSprint.ClutchProfileSixty,
                        EightyPercentage = source.SimPedalsSprint.ClutchProfileEighty,
                        HundredPercentage = source.SimPedalsSprint.ClutchProfileHundred
                    }
                },
                SimHandbrakeV2 =
                {
                    HandbrakeProfile =
                    {
                        DeadzoneBottomPercentage = source.SimHandbrakeV2.HandBrakeDeadzoneBottom,
                        ZeroPercentage = source.SimHandbrakeV2.HandBrakeProfileZero,
                        TwentyPercentage = source.SimHandbrakeV2.HandBrakeProfileTwenty,
                        FourtyPercentage = source.SimHandbrakeV2.HandBrakeProfileFourty,
                        SixtyPercentage = source.SimHandbrakeV2.HandBrakeProfileSixty,
                        EightyPercentage = source.SimHandbrakeV2.HandBrakeProfileEighty,
                        HundredPercentage = source.SimHandbrakeV2.HandBrakeProfileHundred,
                        MaximumCalibratedForceInKilogram = source.SimHandbrakeV2.MaximumForce
                    }
                },
                SimPedalsUltimate =
                {
                    ThrottleProfile =
                    {
                        DeadzoneBottomPercentage = source.SimPedalsUltimate.ThrottleDeadzoneBottom,
                        DeadzoneTopPercentage = source.SimPedalsUltimate.ThrottleDeadzoneTop,
                        ZeroPercentage = source.SimPedalsUltimate.ThrottleProfileZero,
                        TwentyPercentage = source.SimPedalsUltimate.ThrottleProfileTwenty,
                        FourtyPercentage = source.SimPedalsUltimate.ThrottleProfileFourty,
                        SixtyPercentage = source.SimPedalsUltimate.ThrottleProfileSixty,
                        EightyPercentage = source.SimPedalsUltimate.ThrottleProfileEighty,
                        HundredPercentage = source.SimPedalsUltimate.ThrottleProfileHundred
                    },
                    BrakeProfile =
                    {
                        DeadzoneBottomPercentage = source.SimPedalsUltimate.BrakeDeadzoneBottom,
                        ZeroPercentage = source.SimPedalsUltimate.BrakeProfileZero,
                        TwentyPercentage = source.SimPedalsUltimate.BrakeProfileTwenty,
                        FourtyPercentage = source.SimPedalsUltimate.BrakeProfileFourty,
                        SixtyPercentage = source.SimPedalsUltimate.BrakeProfileSixty,
                        EightyPercentage = source.SimPedalsUltimate.BrakeProfileEighty,
                        HundredPercentage = source.SimPedalsUltimate.BrakeProfileHundred,
                        MaximumCalibratedForceInKilogram = source.SimPedalsUltimate.MaximumForce
                    },
                    ClutchProfile =
                    {
                        DeadzoneBottomPercentage = source.SimPedalsUltimate.ClutchDeadzoneBottom,
                        DeadzoneTopPercentage = source.SimPedalsUltimate.ClutchDeadzoneTop,
                        ZeroPercentage = source.SimPedalsUltimate.ClutchProfileZero,
                        TwentyPercentage = source.SimPedalsUltimate.ClutchProfileTwenty,
                        FourtyPercentage = source.SimPedalsUltimate.ClutchProfileFourty,
                        SixtyPercentage = source.SimPedalsUltimate.ClutchProfileSixty,
                        EightyPercentage = source.SimPedalsUltimate.ClutchProfileEighty,
                        HundredPercentage = source.SimPedalsUltimate.ClutchProfileHundred
                    },
                },
                SimPedalsRacecenter =
                {
                    ThrottleProfile =
                    {
                        DeadzoneBottomPercentage = source.SimPedalsRacecenter.ThrottleDeadzoneBottom,
                        DeadzoneTopPercentage = source.SimPedalsRacecenter.ThrottleDeadzoneTop,
                        ZeroPercentage = source.SimPedalsRacecenter.ThrottleProfileZero,
                        TwentyPercentage = source.SimPedalsRacecenter.ThrottleProfileTwenty,
                        FourtyPercentage = source.SimPedalsRacecenter.ThrottleProfileFourty,
                        SixtyPercentage = source.SimPedalsRacecenter.ThrottleProfileSixty,
                        EightyPercentage = source.SimPedalsRacecenter.ThrottleProfileEighty,
                        HundredPercentage = source.SimPedalsRacecenter.ThrottleProfileHundred
                    },
                    BrakeProfile =
                    {
                        DeadzoneBottomPercentage = source.SimPedalsRacecenter.BrakeDeadzoneBottom,
                        ZeroPercentage = source.SimPedalsRacecenter.BrakeProfileZero,
                        TwentyPercentage = source.SimPedalsRacecenter.BrakeProfileTwenty,
                        FourtyPercentage = source.SimPedalsRacecenter.BrakeProfileFourty,
                        SixtyPercentage = source.SimPedalsRacecenter.BrakeProfileSixty,
                        EightyPercentage = source.SimPedalsRacecenter.BrakeProfileEighty,
                        HundredPercentage = source.SimPedalsRacecenter.BrakeProfileHundred,
                        MaximumCalibratedForceInKilogram = source.SimPedalsRacecenter.MaximumForce
                    },
                    ClutchProfile =
                    {
                        DeadzoneBottomPercentage = source.SimPedalsRacecenter.ClutchDeadzoneBottom,
                        DeadzoneTopPercentage = source.SimPedalsRacecenter.ClutchDeadzoneTop,
                        ZeroPercentage = source.SimPedalsRacecenter.ClutchProfileZero,
                        TwentyPercentage = source.SimPedalsRacecenter.ClutchProfileTwenty,
                        FourtyPercentage = source.SimPedalsRacecenter.ClutchProfileFourty,
                        SixtyPercentage = source.SimPedalsRacecenter.ClutchProfileSixty,
                        EightyPercentage = source.SimPedalsRacecenter.ClutchProfileEighty,
                        HundredPercentage = source.SimPedalsRacecenter.ClutchProfileHundred
                    },
                }
            };
        }
    }
}
