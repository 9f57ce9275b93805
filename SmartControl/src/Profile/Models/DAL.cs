using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using LibEvremex;
using LibEvremex.Database;

namespace SmartControl.Profile.Models
{
    /// <summary>
    /// This is the Data Access Layer for SmartControlProfiles from/to the DatabaseAccess (which is done within this instance).
    /// </summary>
    //
    // This class is essentially a singleton, because we turn it into one explicitly. Some
    // information about this pattern can be found at: https://csharpindepth.com/articles/singleton
    //
    public class DAL
    {
        // Event that other can subscribe to to be notified that the database has been changed by
        // this DAL class.
        public event Action DatabaseChanged;

        // This enables the singleton access to the underlying DAL
        public static DAL Instance
        {
            // Created on first access; the constructor already loads every stored profile.
            get { return _instance ?? (_instance = new DAL()); }
        }

        // We make the constructor private so no one can initialize instances, only the one
        // referenced via, and automatically handled by, the Instance property is allowed
        private DAL()
        {
            // Building an XmlSerializer for a type is costly, so one instance is kept for the
            // lifetime of the DAL.
            _simProfileSerializer = new XmlSerializer(typeof(SimProfile));
            _cache = new Dictionary<Guid, SmartControlProfile>();

            // Just before someone gets notified, update our internal cache
            DatabaseChanged += UpdateCache; 
            
            // Initial fill, since no change event has fired yet.
            UpdateCache();
        }

        // Internal method to make sure the cache is up-to-date when someone tries to
        // use this DAL. This cache is used in methods expected to be frequently called, like
        // FindSmartControlProfileById below.
        private void UpdateCache()
        {
            // The cache is rebuilt from scratch, so every change reloads and deserializes all
            // profiles.
            _cache.Clear();

            // Profiles with empty stored XML are skipped; XML that fails to deserialize throws out
            // of here and leaves the cache only partly filled.
            DatabaseAccess.GetSmartControlProfileNames().Keys.Select(LoadSmartControlProfileFromDatabase)
                                                             .Where(profile => profile != null)
                                                             .ToList()
                                                             .ForEach(profile => _cache.Add(profile.Id, profile));
        }

        // This method is used to retrieve an existing profile from the database. Note that it only sets the
        // properties which can be stored in the database.
        private SmartControlProfile LoadSmartControlProfileFromDatabase(Guid id)
        {
            string profileXml = DatabaseAccess.ReadSmartControlProfile(id);
            // Returns null so UpdateCache can skip the entry.
            if (string.IsNullOrEmpty(profileXml)) { return null; }

            return new SmartControlProfile { Id        = id,
                                             Name      = DatabaseAccess.GetSmartControlProfileNameFromId(id),
                                             SimProfile = Deserialize(profileXml, id) };
        }

        // Returns a list containing SmartControlProfile instances for all the
        // profiles stored in the database.
        public List<SmartControlProfile> GetSmartControlProfiles()
        {
            // The list is new, but it holds the cached instances, so edits to them are seen by
            // other callers until the next refresh.
            return _cache.Values.ToList();
        }

        // This method is the main manner to query for a specific profile. It can be used as many times
        // as the client desires as it uses the internal cache. It returns null when no profile can be
        // found with the corresponding id.
        public SmartControlProfile FindSmartControlProfileById(Guid id)
        {
            // An unsaved profile still carries Guid.Empty and is not found here.
            return _cache.TryGetValue(id, out SmartControlProfile foundProfile) ? foundProfile : null;
        }

        // Method to search if profile exists with the given name. We do not need to cache these lookups as it is
        // questionable how frequently this method would be called within a short amount of time.
        public SmartControlProfile FindSmartControlProfileByName(string                name,
                                                                 StringComparison comparison = StringComparison.Ordinal)
        {
            // Ordinal by default, so case matters; if several names match, the first in dictionary
            // order is returned.
            return _cache.Where(pair => string.Compare(name, pair.Value.Name, comparison) == 0)
                         .Select(pair => pair.Value)
                         .FirstOrDefault();
        }

        public void CopySmartControlProfile(SmartControlProfile smartControlProfile)
        {
            // The name is changed on the passed instance, so the caller sees the name that was
            // actually stored.
            MakeNameUnique(smartControlProfile);

            // No id is passed or read back, so the passed instance keeps its old Id; the stored
            // copy is found by name.
            DatabaseAccess.SaveSmartControlProfile(smartControlProfile.Name, Serialize(smartControlProfile.SimProfile));
            DatabaseChanged?.Invoke();
        }

        // Method to create a SmartControlProfile in the database from the client (by supplying a SmartControlProfile
        // which can then be found with FindSmartControlProfileByName above - if calling right afterwards).
        public void CreateSmartControlProfile(SmartControlProfile smartControlProfile)
        {
            MakeNameUnique(smartControlProfile);

            DatabaseAccess.SaveSmartControlProfile(smartControlProfile.Name, Serialize(smartControlProfile.SimProfile));
            DatabaseChanged?.Invoke();
        }

        // Method to update an already existing profile.
        public void UpdateSmartControlProfile(SmartControlProfile smartControlProfile)
        {
            // Before updating, we need to check whether we have a different profile with the same name (when
            // the names of both profiles are identical but the Id differs, the name of this profile is made unique).
            SmartControlProfile otherProfile = FindSmartControlProfileByName(smartControlProfile.Name, StringComparison.Ordinal);
            // A match on this profile's own Id is not a clash, so it keeps its name; only another
            // profile with that name forces a rename.
            if (otherProfile != null)
            {
                if (!otherProfile.Id.Equals(smartControlProfile.Id))
                {
                    MakeNameUnique(smartControlProfile);
                }
            }

            DatabaseAccess.UpdateSmartControlProfile(smartControlProfile.Id, smartControlProfile.Name, Serialize(smartControlProfile.SimProfile));
            DatabaseChanged?.Invoke();
        }

        // Method to remove a profile with the given id.
        public void DeleteSmartControlProfileById(Guid id)
        {
            DatabaseAccess.DeleteSmartControlProfile(id);
            DatabaseChanged?.Invoke();
        }

        // Method to (internally) ensure we have a unique name when storing anything from the
        // client: a numbered suffix is added to the requested name until it no longer matches
        // any profile name stored in the database.
        private static void MakeNameUnique(SmartControlProfile smartControlProfile)
        {
            // Checked against the database rather than the cache.
            var profileNames = DatabaseAccess.GetSmartControlProfileNames().Values.ToHashSet();

            string requestedProfileName = smartControlProfile.Name;
            // The suffix is rebuilt from the requested name each time. Example: "Race" with "Race"
            // and "Race (1)" stored becomes "Race (2)". As a ushort it wraps to 0 after 65535.
            ushort suffixNumber         = 0;
            while (profileNames.Contains(smartControlProfile.Name))
            {
                // Note: we consider the name and the id as separate attributes. So when
                //       the name needs to change, we do NOT change the id.
                smartControlProfile.SetNameNoEvents($"{requestedProfileName} ({++suffixNumber})");
            }
        }

        // Method to serialize the settings
        private string Serialize(SimProfile simProfile)
        {
            // XML written through a StringWriter declares utf-16 as its encoding.
            var stringWriter = new StringWriter();
            _simProfileSerializer.Serialize(stringWriter, simProfile);

            return stringWriter.ToString();
        }

        // Method to deserialize the settings into the SimProfile class instance.
        private SimProfile Deserialize(string simProfileXml, Guid id)
        {
            var stringReader = new StringReader(simProfileXml);
            try
            {
                var simProfile = (SimProfile)_simProfileSerializer.Deserialize(stringReader);
                // The XML does not hold the id, so it is set from the database key to match the
                // wrapper.
                simProfile.Id = id;
                return simProfile;
            }
            catch (Exception e)
            {
                // The raw XML becomes the message, and the original error is kept as the inner
                // exception.
                throw new Exception(simProfileXml, e);
            }
        }

        // Internal, cached serializer for the XML Settings structure.
        private readonly XmlSerializer _simProfileSerializer;

        // Internal cache used for quick lookups. It is refreshed every time this DAL
        // changes the database.
        private readonly Dictionary<Guid, SmartControlProfile> _cache;

        // Helper instance alias for the singleton pattern.
        private static DAL _instance;
    }
}
