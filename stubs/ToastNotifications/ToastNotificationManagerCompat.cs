// Stands in for ToastNotificationManagerCompat of Microsoft.Toolkit.Uwp.Notifications, which
// cannot be restored for net48 here. There is no notification history on these machines, so
// removing a toast from it does nothing.
namespace Microsoft.Toolkit.Uwp.Notifications
{
    public static class ToastNotificationManagerCompat
    {
        public static ToastNotificationHistoryCompat History { get; } = new ToastNotificationHistoryCompat();
    }

    /// <summary>
    /// The notification history of the app.
    /// </summary>
    public class ToastNotificationHistoryCompat
    {
        public void Remove(string tag, string group)
        {
        }
    }
}
