using LibEvremex.Sim_Wheel_One.Enum;
using System;

namespace LibEvremex.Framework
{
    /// <summary>
    /// Describes a physical device input. Equality and hashing use the type, the action and the
    /// name together.
    /// </summary>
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
        /// Gets the type of the input.
        /// </summary>
        private EPhysicalInputType TypeValue { get; }

        /// <summary>
        /// Gets the type of the input.
        /// </summary>
        public EPhysicalInputType Type
        {
            get { return TypeValue; }
        }

        /// <summary>
        /// Gets the action of the input.
        /// </summary>
        private EInputAction ActionValue { get; }

        /// <summary>
        /// Gets the action of the input.
        /// </summary>
        public EInputAction Action
        {
            get { return ActionValue; }
        }

        /// <summary>
        /// Gets the name of the input.
        /// </summary>
        private string NameValue { get; }

        /// <summary>
        /// Gets the name of the input.
        /// </summary>
        public string Name
        {
            get { return NameValue; }
        }

        public override bool Equals(object obj)
        {
            // Reference check first, so comparing an instance with itself never touches NameValue.
            if (obj == this)
            {
                return true;
            }

            // The "as" cast makes null and other types return false.
            PhysicalInputAttribute objAttr = obj as PhysicalInputAttribute;

            if (objAttr == null)
            {
                return false;
            }

            if (!TypeValue.Equals(objAttr.TypeValue))
            {
                return false;
            }

            if (!ActionValue.Equals(objAttr.ActionValue))
            {
                return false;
            }

            if (!NameValue.Equals(objAttr.NameValue))
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Uses the same three fields as Equals, so equal attributes always hash the same.
            return Name.GetHashCode() ^ ActionValue.GetHashCode() ^ TypeValue.GetHashCode();
        }
    }
}
