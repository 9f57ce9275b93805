using LibEvremex.Framework;
using LibEvremex.Interface;

namespace SmartControl
{
    /// <summary>
    /// Application-wide requests between view models that do not know each other: the window blur
    /// (App), and the profile bar's "save as" and "save to" (the profile tab).
    /// </summary>
    public class ApplicationEvents
    {
        public static ApplicationEvents Instance { get; } = new ApplicationEvents();

        /// <summary>
        /// True blurs the main window and shows its overlay, false removes both.
        /// </summary>
        public EventWrapper<bool> BlurSmartControlWindowRequest { get; } = new EventWrapper<bool>();

        public EventWrapper SaveProfileAsRequest { get; } = new EventWrapper();

        /// <summary>
        /// Carries the device whose settings are to be saved into a stored profile.
        /// </summary>
        public EventWrapper<IProfileDevice> SaveProfileToRequest { get; } = new EventWrapper<IProfileDevice>();
    }
}
