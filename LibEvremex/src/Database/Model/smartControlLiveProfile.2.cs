/*
 * Represents a profile with an optional integer id, a name and a one- or two-key shortcut. The
 * static ActiveProfileId marks which profile is active across all instances. Id 0 is the empty
 * profile, which cannot be deleted, renamed or given user bindings.
 */
namespace LibEvremex.Database.Model
{
    using LibEvremex.Framework;

    public class SmartControlLiveProfile
    {
        /// <summary>
        /// Shared by all instances; -1 means no profile is active, as long as no profile uses that
        /// id.
        /// </summary>
        public static int ActiveProfileId = -1;

        /// <summary>
        /// the standard (empty) profile when you have not choosen any binding.
        /// </summary>
        public const int EmptyProfileId = 0;

        public EventWrapper<SmartControlLiveProfile> Event;
        public SmartControlLiveProfile()
        {
            // A null Id is unequal to every int, so such a profile is never active, and
            // CanBeDeleted, CanContainUserBindings and CanBeRenamed all return true.
            this.Id = null;
            this.Event = new EventWrapper<SmartControlLiveProfile>();
        }

        /// <summary>
        /// added and maintained by StackExchange.Dapper.
        /// </summary>
        public SmartControlLiveProfile(int id)
        {
            this.Id = id;
            this.Event = new EventWrapper<SmartControlLiveProfile>();
        }

        public int? Id { get; private set; }

        public string Name { get; set; }

        public string FirstKey { get; set; }

        public string SecondKey { get; set; }

        /// <summary>
        /// String concatenation treats null as empty, so FirstKey "A" with SecondKey null gives
        /// "A".
        /// </summary>
        public string ShortcutId
        {
            get
            {
                return this.FirstKey + this.SecondKey;
            }
        }

        public bool IsActive
        {
            get
            {
                return this.Id == ActiveProfileId;
            }
        }

        public bool CanBeDeleted
        {
            get
            {
                return this.Id != EmptyProfileId;
            }
        }

        public bool CanContainUserBindings
        {
            get
            {
                return this.Id != EmptyProfileId;
            }
        }

        public bool CanBeRenamed
        {
            get
            {
                return this.Id != EmptyProfileId;
            }
        }
    }
}
