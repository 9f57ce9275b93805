/*
 * Describes a profile with a nullable id, a name and a two-key shortcut. Id 0 marks the empty
 * profile, which cannot be deleted, renamed or given user bindings. The static ActiveProfileId is
 * shared by all instances and decides which profile reports itself active.
 */
using LibEvremex.Framework;

namespace LibEvremex.Database.Model
{
    public class SmartControlLiveProfile
    {
        public const int EmptyProfileId = 0;
        /// <summary>
        /// Starts at -1, so no profile is active until it is set; a profile with a null Id is never
        /// active.
        /// </summary>
        public static int ActiveProfileId = -1;

        public EventWrapper<SmartControlLiveProfile> Event;

        public SmartControlLiveProfile()
        {
            Id = null;
            Event = new EventWrapper<SmartControlLiveProfile>();
        }

        public SmartControlLiveProfile(int id)
        {
            Id = id;
            Event = new EventWrapper<SmartControlLiveProfile>();
        }

        public int? Id { get; private set; }

        public string Name { get; set; }

        public string FirstKey { get; set; }

        public string SecondKey { get; set; }

        public string ShortcutId => FirstKey + SecondKey;

        public bool IsActive => Id == ActiveProfileId;

        /// <summary>
        /// A null Id counts as unequal to 0, so a profile made by the parameterless constructor can
        /// be deleted, renamed and given bindings.
        /// </summary>
        public bool CanBeDeleted => Id != EmptyProfileId;

        public bool CanContainUserBindings => Id != EmptyProfileId;

        public bool CanBeRenamed => Id != EmptyProfileId;
    }
}
