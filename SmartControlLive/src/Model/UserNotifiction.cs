/*
 * Shows text messages as Windows toast notifications when visual notifications are enabled, and
 * keeps the audio notification object alongside. VisualNotification listens to SendNotification on
 * the SystemEvents singleton and shows each message on a new background thread, after removing the
 * earlier toast with the same tag and group. If showing fails with InvalidOperationException, it
 * rebuilds the notification registry key under the current user's classes, logs the error and asks
 * the user to restart.
 */
using System;
using System.IO;
using Microsoft.Toolkit.Uwp.Notifications;
using SmartControlLive.Model.ExtensionMethod;
using System.Threading;
using Microsoft.Win32;
using NLog;
using System.Windows;

namespace SmartControlLive.Model
{
    public class UserNotification
    {
        private VisualNotification _visualNotification;
        private AudioNotification _audioNotification;

        public UserNotification(VisualNotificationSetting visualNotification,
            AudioNotificationSetting audioNotificationSetting)
        {
            // The visual object subscribes to SendNotification as soon as it is built here.
            Visual = new VisualNotification(visualNotification);
            Audio = new AudioNotification(audioNotificationSetting);
        }

        public VisualNotification Visual
        {
            get => _visualNotification;
            private set => _visualNotification = value;
        }

        public AudioNotification Audio
        {
            get => _audioNotification;
            private set => _audioNotification = value;
        }
    }

    public class VisualNotification
    {
        #region Constance

        /// <summary>
        /// Tag and group mark each toast so the next message can remove the previous one from the
        /// history first.
        /// </summary>
        private const string TOAST_HEADER = "SmartControl Live";
        private const string TOAST_TAG_ID = "HEU_4212";
        private const string TOAST_GROUP_ID = "Fabrikam SmartControl Live";

        /// <summary>
        /// Registry names used only by the recovery path; the temporary key sits beside the
        /// notification key under the same parent.
        /// </summary>
        private const string NOTIFICATION_KEY = "AppUserModelId";
        private const string NOTIFICATION_KEY_PATH = "Software\\Classes\\AppUserModelId";
        private const string PARENT_KEY_PATH = "Software\\Classes";
        private const string TEMP_KEY_PATH = "Software\\Classes\\FabrikamTemp";
        private const string TEMP_KEY = "FabrikamTemp";

        #endregion

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private VisualNotificationSetting _visualNotificationSetting;
        private SystemEvents _systemEvents;
        /// <summary>
        /// Thread of the last toast; a new message aborts it before starting another.
        /// </summary>
        private Thread _thread;

        public VisualNotification(VisualNotificationSetting visualNotificationSetting)
        {
            Setting = visualNotificationSetting;

            _systemEvents = SystemEvents.GetInstance;
            _systemEvents.SendNotification.Subscribe(SendNotification);
        }

        public VisualNotificationSetting Setting
        {
            get => _visualNotificationSetting;
            private set => _visualNotificationSetting = value;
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
            var iconPath = Path.GetFullPath("View\\Image\\Fabrikam.ico");

            if (_thread != null)
            {
                _thread.Abort();
            }

            _thread = new Thread(() =>
            {
                try
                {
                    // Removes the earlier toast with this tag and group before the new one is
                    // shown.
                    ToastNotificationManagerCompat.History.Remove(TOAST_TAG_ID, TOAST_GROUP_ID);
                    new ToastContentBuilder()
                        .AddText(message)
                        .Show(toast =>
                        {
                            // Expires a tenth of a second after creation, so the toast does not
                            // linger in the notification history.
                            toast.ExpirationTime = DateTime.Now.AddSeconds(0.1);
                            toast.Tag = TOAST_TAG_ID;
                            toast.Group = TOAST_GROUP_ID;
                            toast.ExpiresOnReboot = true;
                        });
                }
                catch(InvalidOperationException e)
                {
                    //Copy all values from that key (toBeCopied) to tempLocation
                    RegistryKey toBeCopied = Registry.CurrentUser.OpenSubKey(NOTIFICATION_KEY_PATH, true);
                    // The key is rebuilt by copying its values to the temporary key, deleting its
                    // tree, recreating it and copying the values back, then deleting the temporary
                    // key; CopyKeys does both copies.
                    RegistryKey parentKey = Registry.CurrentUser.OpenSubKey(PARENT_KEY_PATH, true);
                    parentKey.CreateSubKey(TEMP_KEY);
                    RegistryKey tempLocation = Registry.CurrentUser.OpenSubKey(TEMP_KEY_PATH, true);

                    toBeCopied.CopyKeys(tempLocation);

                    //Delete the AppUserModelId key
                    toBeCopied.Close();
                    parentKey.DeleteSubKeyTree(NOTIFICATION_KEY);

                    //Recreate AppUserModelId key
                    parentKey.CreateSubKey(NOTIFICATION_KEY);
                    toBeCopied = Registry.CurrentUser.OpenSubKey(NOTIFICATION_KEY_PATH, true);

                    //copy the values from tempLocation back to the recreated key
                    tempLocation.CopyKeys(toBeCopied);

                    //remove temporary backup tempLocation key
                    tempLocation.Close();
                    parentKey.DeleteSubKeyTree(TEMP_KEY);
                    
                    parentKey.Close();
                    toBeCopied.Close();

                    _logger.Error(e);

                    // Shown from the background thread, so the box does not block the caller of
                    // SendNotification.
                    MessageBox.Show("Could not display visual notification. " +
                        "Please restart SmartControl Live. \n\nIf this continues to occur, please send an email to support@fabrikam.example");
                }
            });

            // A background thread does not keep the process alive at exit.
            _thread.IsBackground = true;
            _thread.Start();
        }
    }
}
