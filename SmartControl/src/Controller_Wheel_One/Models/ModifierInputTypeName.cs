/*
 * Holds string constants for two option sets, input mode and secondary output type. Each set also
 * exposes a Values list giving its options in a fixed order.
 */
using System.Collections.Generic;

namespace SmartControl.Controller_Wheel_One.Models
{
    public static class Mode
    {
        #region Fields

        public static string Hold => "hold";
        
        public static string Pulse => "pulse";
        
        #endregion

        #region Properties
        
        /// <summary>
        /// Filled once, during static initialisation, from the two properties, so the list order is
        /// Hold, then Pulse.
        /// </summary>
        public static readonly List<string> Values = new List<string> { Hold, Pulse };
        
        #endregion
    }
    
    public static class SecondaryOutputType
    {
        public static string Off => "none"; // doc_controller uses "none", wizard interprets as "off"
        public static string And => "and";
        public static string Or => "or";
        public static string Single => "single";
        public static string FnHold => "Fn (hold)";
        public static string FnToggle => "Fn (toggle)";

        /// <summary>
        /// Built from the properties above, which return constant literals, so the list always
        /// starts with Off and keeps the declared order.
        /// </summary>
        public static List<string> Values = new List<string> { Off, And, Or, Single, FnHold, FnToggle };
    }
}
