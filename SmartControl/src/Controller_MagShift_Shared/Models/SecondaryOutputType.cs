/*
 * Names how a secondary output combines with the primary one: "none", "and" or "or", listed in
 * that order.
 */
using System.Collections.Generic;

namespace SmartControl.Controller_MagShift_Shared.Models
{
    public static class SecondaryOutputType
    {
        public static string Off => "none";

        public static string And => "and";

        public static string Or => "or";

        public static List<string> Values = new List<string> { Off, And, Or };
    }
}
