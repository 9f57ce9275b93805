/*
 * Names the two input modes, "hold" and "pulse", and lists them in that order.
 */
using System.Collections.Generic;

namespace SmartControl.Controller_MagShift_Shared.Models
{
    public static class Mode
    {
        public static string Hold => "hold";

        public static string Pulse => "pulse";

        public static List<string> Values = new List<string> { Hold, Pulse };
    }
}
