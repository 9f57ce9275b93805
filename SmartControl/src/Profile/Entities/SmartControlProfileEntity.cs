using System;

namespace SmartControl.Profile.Entities
{
    /// <summary>
    /// A stored SmartControl profile as the profile bar shows it: its database id and name.
    /// </summary>
    public class SmartControlProfileEntity
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }
}
