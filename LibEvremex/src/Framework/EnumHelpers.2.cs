/*
 * Provides static helpers that iterate over an enum type's values or count its names and values.
 */
namespace LibEvremex.Framework
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class EnumHelpers
    {
        public static void ForEach<T>(Action<T> action)
                        where T : Enum
        {
            foreach (T item in System.Enum.GetValues(typeof(T)))
            {
                action.Invoke(item);
            }
        }

        public static int UniqueNameCount<T>()
                        where T : Enum
        {
            return System.Enum.GetNames(typeof(T)).Length;
        }

        public static int UniqueValueCount<T>()
                        where T : Enum
        {
            // Counts distinct values, which can be fewer than UniqueNameCount when names share a
            // value; for example, A = 1 and B = 1 give two names but one value.
            return ((IEnumerable<T>)System.Enum.GetValues(typeof(T))).Distinct().Count();
        }
    }
}
