namespace LibEvremex.Framework
{
    using System;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// Reads attributes from enum fields by reflection.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// Returns the description of the enum value or the name of the enum value if the description attribute is not found
        /// </summary>
        /// <param name="genericEnum">Enum for which the description should be returned.</param>
        /// <returns>The value of <see cref="DescriptionAttribute.Description"/> or the name if no <see cref="DescriptionAttribute"/> is found/>.</returns>
        public static string GetDescription(this Enum genericEnum)
        {
            DescriptionAttribute description;
            // Falls back to the member name, so the result is never null for a named value.
            if (!genericEnum.TryGetAttribute(out description))
            {
                return genericEnum.ToString();
            }

            return description.Description;
        }

        /// <summary>
        /// Returns the first attribute of the given type of the enum value.
        /// </summary>
        /// <typeparam name="T">Type of the attribute for which the search should be performed.</typeparam>
        /// <param name="genericEnum">Enum on which the attributes are searched for.</param>
        /// <param name="attr">Attribute represented by the given type(out).</param>
        /// <returns>True if an attribute is found.</returns>
        public static bool TryGetAttribute<T>(this Enum genericEnum, out T attr)
            where T : Attribute
        {
            // A combined flags value or an undefined number such as (E)99 has no matching member.
            // ToString then gives "A, B" or "99", and GetMember finds nothing.
            var info = genericEnum.GetType().GetMember(genericEnum.ToString());

            // An empty result comes from an undefined or combined value, not from an error, so
            // false is returned instead of throwing.
            if (info.Length == 0)
            {
                attr = null;
                return false;
            }

            // Inherited attributes are not searched. Only the first match is returned.
            var attributes = info[0].GetCustomAttributes(typeof(T), false);
            if (attributes.Length == 0)
            {
                attr = null;
                return false;
            }

            attr = (T)attributes.ElementAt(0);
            return true;
        }
    }
}
