// Stands in for the toast notification builder of Microsoft.Toolkit.Uwp.Notifications, which
// cannot be restored for net48 here. It shows no Windows toast: the text of a shown toast is
// written to the trace output.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Microsoft.Toolkit.Uwp.Notifications
{
    /// <summary>
    /// Collects the text lines of one toast and shows it.
    /// </summary>
    public class ToastContentBuilder
    {
        private readonly List<string> _texts = new List<string>();

        public ToastContentBuilder AddText(string text)
        {
            _texts.Add(text);
            return this;
        }

        /// <summary>
        /// Lets the caller set the toast's tag, group and expiry, then writes the toast to the trace.
        /// </summary>
        public void Show(Action<ToastNotification> customize)
        {
            var toast = new ToastNotification();
            customize?.Invoke(toast);
            Trace.WriteLine($"Toast [{toast.Group}/{toast.Tag}]: {string.Join(" ", _texts)}");
        }
    }

    /// <summary>
    /// The settings the caller gives a toast before it is shown.
    /// </summary>
    public class ToastNotification
    {
        public DateTimeOffset? ExpirationTime { get; set; }
        public string Tag { get; set; }
        public string Group { get; set; }
        public bool ExpiresOnReboot { get; set; }
    }
}
