using LibEvremex.Sim_Wheel_One.Enum;
using System;

namespace LibEvremex.Framework
{
    /// <summary>
    /// Extensions of <see cref="System.Enum"/> that allow to get data related to physical inputs on the device.
    /// </summary>
    public static class PhysicalInputExtensions
    {
        /// <summary>
        /// Returns the name of the input from the attributes, or the value of the Enum as a string if the attributes are not found.
        /// </summary>
        /// <param name="genericEnum">Source enum (the input), that needs to have a name.</param>
        /// <returns>The name from the attributes, or the value of the Enum.</returns>
        public static string GetPhysicalInputName(this System.Enum genericEnum)
        {
            // Lookup order is PhysicalInputAttribute, then DescriptionAttribute, then the member
            // name.
            PhysicalInputAttribute attr;
            if (!genericEnum.TryGetAttribute(out attr))
            {
                // This fallback gives a description or name, not a type. Callers cannot tell which
                // kind of text they got.
                return genericEnum.GetDescription();
            }

            return attr.Name;
        }

        /// <summary>
        /// Returns the type of the input from the attributes, or the value of the Enum as a string if the attributes are not found.
        /// </summary>
        /// <param name="genericEnum">Source enum (the input), that needs to have a type.</param>
        /// <returns>The type from the attributes, or the value of the Enum.</returns>
        public static string GetPhysicalInputType(this System.Enum genericEnum)
        {
            // Same fallback chain as GetPhysicalInputName.
            PhysicalInputAttribute attr;
            if (!genericEnum.TryGetAttribute(out attr))
            {
                return genericEnum.GetDescription();
            }

            // Returns the description of the attribute's type value, or that value's own name if
            // it has no description.
            return attr.Type.GetDescription();
        }

        /// <summary>
        /// Returns the action of the input from the attributes, or the value of the Enum as a string if the attributes are not found.
        /// </summary>
        /// <param name="genericEnum">Source enum (the input), that needs to have an action.</param>
        /// <returns>The type from the attributes, or the value of the Enum.</returns>
        public static string GetPhysicalInputAction(this System.Enum genericEnum)
        {
            PhysicalInputAttribute attr;
            if (!genericEnum.TryGetAttribute(out attr))
            {
                // Same fallback chain as GetPhysicalInputName.
                return genericEnum.GetDescription();
            }

            // Returns the description of the attribute's action value, or that value's own name.
            return attr.Action.GetDescription();
        }
    }
}
