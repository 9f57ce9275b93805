/*
 * Tags enum members with a physical input type, an input action and a display name, and reads them
 * back as text. The extension methods find the attribute through TryGetAttribute. A member without
 * it falls back to its description, so all three methods return the same text for an untagged
 * member.
 */
using LibEvremex.Sim_Wheel_One.Enum;

namespace LibEvremex.Framework
{
    using System;

    [AttributeUsage(AttributeTargets.All)]
    public class PhysicalInputAttribute : Attribute
    {
        public PhysicalInputAttribute(EPhysicalInputType type, EInputAction action, string name)
        {
            TypeValue = type;
            ActionValue = action;
            NameValue = name;
        }

        /// <summary>
        /// Private getter-only storage set once by the constructor; the public properties below
        /// expose it read-only.
        /// </summary>
        private EPhysicalInputType TypeValue { get; }

        public EPhysicalInputType Type => TypeValue;

        private EInputAction ActionValue { get; }

        public EInputAction Action => ActionValue;

        private string NameValue { get; }

        public string Name => NameValue;

        /// <summary>
        /// Two attributes are equal when type, action and name all match; the reference check
        /// returns early for the same instance.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (obj == this)
            {
                return true;
            }

            if (obj is not PhysicalInputAttribute other)
            {
                return false;
            }

            return TypeValue == other.TypeValue && ActionValue.Equals(other.ActionValue) &&
                   NameValue.Equals(other.NameValue);
        }

        public override int GetHashCode()
        {
            // XORs the three part hashes, so attributes that are equal under Equals always hash
            // alike.
            return Name.GetHashCode() ^ ActionValue.GetHashCode() ^ TypeValue.GetHashCode();
        }
    }

    public static class PhysicalInputExtensions
    {
        public static string GetPhysicalInputName(this Enum genericEnum)
        {
            return genericEnum.TryGetAttribute(out PhysicalInputAttribute attribute)
                    ? attribute.Name
                    : genericEnum.GetDescription();
        }

        public static string GetPhysicalInputType(this Enum genericEnum)
        {
            // Returns the description of the stored type enum, not the attribute's name.
            return genericEnum.TryGetAttribute(out PhysicalInputAttribute attribute)
                    ? attribute.Type.GetDescription()
                    : genericEnum.GetDescription();
        }

        public static string GetPhysicalInputAction(this Enum genericEnum)
        {
            // Returns the description of the stored action enum, looked up the same way.
            return genericEnum.TryGetAttribute(out PhysicalInputAttribute attribute)
                    ? attribute.Action.GetDescription()
                    : genericEnum.GetDescription();
        }
    }
}
