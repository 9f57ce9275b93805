/*
 * Reads attributes off enum members through reflection, looking each member up by the value's
 * name. GetDescription returns a DescriptionAttribute's text and falls back to the value's name.
 */
using System.ComponentModel;
using System.Linq;

namespace LibEvremex.Framework
{
    using System;

    public static class EnumExtensions
    {
        public static string GetDescription(this Enum genericEnum)
        {
            if(!genericEnum.TryGetAttribute(out DescriptionAttribute attr))
            {
                return genericEnum.ToString();
            }

            return attr.Description;
        }

        public static bool TryGetAttribute < T >(this Enum genericEnum, out T attr)
                where T : Attribute
        {
            // A value with no named member, such as a cast number or a combined flags value like
            // "A, B", finds nothing here, so the method reports false.
            var member = genericEnum.GetType().GetMember(genericEnum.ToString());
            if (member.Length != 0)
            {
                var attributes = member[0].GetCustomAttributes(typeof(T), false);
                if (attributes.Length != 0)
                {
                    // Only the first matching attribute is returned.
                    attr = (T) attributes.ElementAt(0);
                    return true;
                }
            }

            attr = null;
            return false;
        }
    }
}
