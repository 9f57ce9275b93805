/*
 * Generic helpers over an enum type's declared members, built on Enum.GetNames and Enum.GetValues.
 */
using System.Linq;

namespace LibEvremex.Framework
{
    using System;

    public static class EnumHelpers
    {
        public static void ForEach < T >(Action < T > action)
                where T : Enum
        {
            foreach (T enumeration in Enum.GetValues(typeof(T)))
            {
                action(enumeration);
            }
        }

        /// <summary>
        /// Counts names, so aliases sharing a value each count; e.g. A = 1, B = 1 gives 2 names but
        /// 1 unique value.
        /// </summary>
        public static int UniqueNameCount < T >()
                where T : Enum
        {
            return Enum.GetNames(typeof(T)).Length;
        }

        public static int UniqueValueCount < T >()
                where T : Enum
        {
            return Enum.GetValues(typeof(T))
                       .Cast < T >()
                       .Distinct()
                       .Count();
        }

        /// <summary>
        /// GetValues sorts values by unsigned magnitude, so this gives the largest value, not the
        /// last one declared; an enum with no members makes Last throw.
        /// </summary>
        public static T LastValue < T >()
                where T : Enum
        {
            return Enum.GetValues(typeof(T))
                       .Cast < T >()
                       .Last();
        }
    }
}
