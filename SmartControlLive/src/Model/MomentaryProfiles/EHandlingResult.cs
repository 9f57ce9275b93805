namespace SmartControlLive.Model.MomentaryProfiles;

/// <summary>
/// Defines whether an event raised was handled or not handled.
/// </summary>
public enum EHandlingResult
{
    /// <summary>
    /// Zero is the default, so an uninitialised result reads as not handled.
    /// </summary>
    Unhandled = 0,
    Handled = 1
}
