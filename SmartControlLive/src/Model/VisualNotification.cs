/*
 * Shows a Windows toast for each notification request while the setting is enabled. The
 * constructor subscribes SendNotification to the system-wide notification event. Each toast is
 * built and shown on a new background thread, replacing any earlier toast that has the same tag
 * and group. If showing fails with InvalidOperationException, the per-user AppUserModelId class
 * key is rebuilt through a temporary key, the error is logged and the user is told to restart.
 */
using LibEvremex.Framework;
using Microsoft.Toolkit.Uwp.Notifications;
using NLog;
using SmartControlLive.Model.ExtensionMethod;
using System;
using System.IO;
using System.Threading;
using System.Windows;
using Microsoft.Win32;

namespace SmartControlLive.Model
{
    public class VisualNotification
    {
        private VisualNotificationSetting _visualNotificationSetting;

        private const string TOAST_HEADER = "SmartControl Live";
        private const string TOAST_TAG_ID = "HEU_4212";
        private const string TOAST_GROUP_ID = "Evremex SmartControl Live";
        private const string NOTIFICATION_KEY = "AppUserModelId";
        private const string NOTIFICATION_KEY_PATH = @"Software\Classes\" + NOTIFICATION_KEY;
        private const string PARENT_KEY_PATH = @"Software\Classes";
        private const string TEMP_KEY_PATH = @"Software\Classes\EvremexTemp";
        private const string TEMP_KEY = "EvremexTemp";
        private SystemEvents _systemEvents;

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private Thread _thread;

        public VisualNotification(VisualNotificationSetting visualNotificationSetting)
        {
            Setting = visualNotificationSetting;
            _systemEvents = SystemEvents.GetInstance;

            _systemEvents.SendNotification.Subscribe(SendNotification);
        }

        public VisualNotificationSetting Setting
        {
            get { return _visualNotificationSetting; }
            private set { _visualNotificationSetting = value; }
        }

        public void SendNotification(string message)
        {
            if (_visualNotificationSetting.IsEnabled)
            {
                ShowToast(TOAST_HEADER, message);
            }
        }

        private void ShowToast(string header, string message)
        {
            string path = Path.GetFullPath("View\\Image\\Evremex.ico");

            // The thread from the previous call is aborted before a new one is created, so only
            // one toast thread is tracked at a time.
            if (_thread != null)
            {
                _thread.Abort();
            }

            _thread = new Thread(() =>
            {
                try
                {
                    // Removing the earlier toast with this tag and group from the history first
                    // keeps at most one of them listed.
                    ToastNotificationManagerCompat.History.Remove(TOAST_TAG_ID, TOAST_GROUP_ID);
                    new ToastContentBuilder().AddText(message).Show(toast =>
                    {
                        // An expiration a tenth of a second from now makes the toast leave the
                        // notification history almost as soon as it appears.
                        toast.ExpirationTime = DateTime.Now.AddSeconds(0.1);
                        toast.Tag = TOAST_TAG_ID;
                        toast.Group = TOAST_GROUP_ID;
                        toast.ExpiresOnReboot = true;
                    });
                }
                catch (InvalidOperationException ex)
                {
                    // Both keys are opened writable; the key's values and subkeys are copied into
                    // a freshly created temporary sibling, then the original tree is deleted and
                    // recreated empty.
                    RegistryKey notificationKey = Registry.CurrentUser.OpenSubKey(NOTIFICATION_KEY_PATH, true);
                    RegistryKey classKey = Registry.CurrentUser.OpenSubKey(PARENT_KEY_PATH, true);
                    classKey.CreateSubKey(TEMP_KEY);
                    RegistryKey tempKey = Registry.CurrentUser.OpenSubKey(TEMP_KEY_PATH, true);

                    notificationKey.CopyKeys(tempKey);
                    notificationKey.Close();

                    classKey.DeleteSubKeyTree(NOTIFICATION_KEY);
                    classKey.CreateSubKey(NOTIFICATION_KEY);

                    notificationKey = Registry.CurrentUser.OpenSubKey(NOTIFICATION_KEY_PATH, true);
                    // Copying back puts the same values and subkeys under the newly created key,
                    // after which the temporary tree is deleted.
                    tempKey.CopyKeys(notificationKey);
                    tempKey.Close();

                    classKey.DeleteSubKeyTree(TEMP_KEY);
                    classKey.Close();
                    notificationKey.Close();

                    _logger.Error(ex);
                    MessageBox.Show("Could not display visual notification. Please restart SmartControl Live. \n\nIf this continues to occur, please send an email to support@vendor.example");
                }
            });

            // As a background thread it does not keep the process alive when the application
            // exits.
            _thread.IsBackground = true;
            _thread.Start();
        }
    }
}
