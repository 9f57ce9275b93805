/*
 * Owns the tray icon and its right-click menu, and keeps three on/off states in step: the paused
 * state, the two notification settings and automatic startup. The menu is built on its first
 * opening, with texts taken from the state at that moment. After that, each click handler updates
 * the menu text, the stored setting or registry value and the icon together, then raises the
 * matching shared event. This class also subscribes to those events, so a change made from the
 * menu passes through its own handlers again. Automatic startup is an entry under the current
 * user's Run key in the 64-bit registry view.
 */
using LibEvremex.Framework;
using Microsoft.Win32;
using System;
using System.Windows.Forms;
using System.ComponentModel;
using SmartControlLive.Model;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using SmartControlLive.View;
using SystemEvents = SmartControlLive.Model.SystemEvents;

namespace SmartControlLive
{
    /// <summary>
    /// The setting and notification objects must exist before construction, because the constructor
    /// subscribes to their Changed events.
    /// </summary>
    public class TrayViewManager
    {
        private Setting _setting;
        private UserNotification _userNotification;
        private NotifyIcon _notifyIcon;
        private ToolStripMenuItem _showSmartControlLiveWindow;
        private ToolStripMenuItem _openSmartControl;
        private ToolStripMenuItem _enableDisableSmartControlLiveMenuItem;
        private ToolStripMenuItem _enableDisableNotificationsMenuItem;
        private ToolStripMenuItem _enableDisableRunOnStartUpMenuItem;
        private ToolStripMenuItem _enableDisableAudioNotificationsMenuItem;
        private SmartControlLiveWindow _smartControlLiveWindow;
        /// <summary>
        /// Volatile, so a value written on one thread is seen by later reads on another.
        /// </summary>
        private volatile bool _showWarningSign;

        /// <summary>
        /// Starts as enabled; a stored pause is applied after construction, when the application
        /// context raises DisableUserEvents.
        /// </summary>
        private bool _isSmartControlLiveEnabled = true;
        /// <summary>
        /// Only a guess until the registry is read, either on the first menu opening or in
        /// HandleRunOnStartUpChanged.
        /// </summary>
        private bool _isRunOnStartUpEnabled = true;

        /// <summary>
        /// Relative to HKEY_CURRENT_USER; the entry named below holds the full path of the
        /// executable, so Windows starts it at sign-in.
        /// </summary>
        private string _registryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        private string _registryValueName = "SmartControl Live";
        /// <summary>
        /// Built from the folder the process started from, at construction time.
        /// </summary>
        private string _registryStringValue = Application.StartupPath + "\\SmartControl Live.exe";

        #region Events
        /// <summary>
        /// Raised only for left clicks; the application context subscribes to it to show and
        /// restore the main window.
        /// </summary>
        public EventWrapper<object> OnLeftMouseClick;

        public TrayViewManager(Setting setting, UserNotification userNotification, SmartControlLiveWindow smartControlLiveWindow)
        {
            _setting = setting;
            _userNotification = userNotification;
            _smartControlLiveWindow = smartControlLiveWindow;

            OnLeftMouseClick = new EventWrapper<object>();

            // Shown at once with the enabled icon; the menu strip starts with no items and is
            // filled in HandleContextMenuStripOpeningEvent.
            _notifyIcon = new NotifyIcon(new Container())
            {
                ContextMenuStrip = new ContextMenuStrip(),
                Icon = Properties.Resources.SmartControl_Live,
                Text = "Evremex SmartControl Live",
                Visible = true
            };

            // These keep the notification menu texts right when the settings change from outside
            // this class. Before the menu is built, the handlers find null items and do nothing.
            _userNotification.Visual.Setting.Changed.Subscribe(HandleVisualNotificationSettingsChangedEvent);
            _userNotification.Audio.Setting.Changed.Subscribe(HandleAudioNotificationSettingsChangedEvent);
            SystemEvents.GetInstance.RunOnStartUpChanged.Subscribe(HandleRunOnStartUpChanged);
            // Enable and disable requests may come from any publisher, including this class's own
            // menu handler.
            SystemEvents.GetInstance.EnableUserEvents.Subscribe(HandelEnalbeUserEvens);
            SystemEvents.GetInstance.DisableUserEvents.Subscribe(HandelDisableUserEvents);

            _notifyIcon.ContextMenuStrip.Opening += HandleContextMenuStripOpeningEvent;
            // Click fires for every mouse button; the right button opens the menu strip by itself.
            _notifyIcon.Click += OnMouseClick;
        }

        // Raised when the user clicks on the SmartControl Live icon.
        private void OnMouseClick(object sender, EventArgs e)
        {
            // Only a mouse click with the left button raises the event; other buttons and
            // non-mouse clicks are ignored.
            if (e is MouseEventArgs mouseEventArgs && mouseEventArgs.Button == MouseButtons.Left){
                OnLeftMouseClick.Raise(new object());
            }
		}
        #endregion

        #region Properties
        /// <summary>
        /// Setting it picks one of four icons from the paused flag and the warning flag. For
        /// example, paused with a warning gives the disabled warning icon.
        /// </summary>
        public bool ShowWarningSign
        {
            get
            {
                return _showWarningSign;
            }
            set
            {
                // Stored first, so the click and event handlers that read ShowWarningSign later
                // see the same value.
                _showWarningSign = value;

                if (_isSmartControlLiveEnabled) // SmartControl Live is enabled
                {
                    if (_showWarningSign)
                    {
                        _notifyIcon.Icon = Properties.Resources.SmartControl_Live_warning;
                    }
                    else
                    {
                        _notifyIcon.Icon = Properties.Resources.SmartControl_Live;
                    }
                }
                else // SmartControl Live is disabled
                {
                    if (_showWarningSign)
                    {
                        _notifyIcon.Icon = Properties.Resources.SmartControl_Live_disabled_warning;
                    }
                    else
                    {
                        _notifyIcon.Icon = Properties.Resources.SmartControl_Live_disabled;
                    }
                }
            }
        }
        #endregion

        #region HandleEvents
        private void HandleVisualNotificationSettingsChangedEvent()
        {
            if(_enableDisableNotificationsMenuItem != null)
            {
                if (_userNotification.Visual.Setting.IsEnabled)
                    _enableDisableNotificationsMenuItem.Text = "Disable notifications";
                else
                    _enableDisableNotificationsMenuItem.Text = "Enable notifications";
            }
        }

        private void HandleAudioNotificationSettingsChangedEvent()
        {
            if(_enableDisableAudioNotificationsMenuItem != null)
            {
                if (_userNotification.Audio.Setting.IsEnabled)
                    _enableDisableAudioNotificationsMenuItem.Text = "Disable audio notifications";
                else
                    _enableDisableAudioNotificationsMenuItem.Text = "Enable audio notifications";
            }
        }

        private void HandleContextMenuStripOpeningEvent(object sender, CancelEventArgs e)
        {
            // An empty strip asks for the opening to be cancelled; clearing Cancel lets the first
            // right-click show the items added below.
            e.Cancel = false;

            // If it is the first time opening the context menu, add the menu items
            if (_notifyIcon.ContextMenuStrip.Items.Count == 0)
            {
                // Each text reflects the state at the first opening; later changes only rewrite
                // Text in the handlers below.
                if (_isSmartControlLiveEnabled)
                    _enableDisableSmartControlLiveMenuItem = ToolStripMenuItemWithHandler("Disable SmartControl Live", "Enable/disable SmartControl Live.", HandleEnableDisableSmartControlLiveClick);
                else
                    _enableDisableSmartControlLiveMenuItem = ToolStripMenuItemWithHandler("Enable SmartControl Live", "Enable/disable SmartControl Live.", HandleEnableDisableSmartControlLiveClick);

                if (_userNotification.Visual.Setting.IsEnabled)
                    _enableDisableNotificationsMenuItem = ToolStripMenuItemWithHandler("Disable notifications", "Enable/disable notifications.", HandleEnableDisableNotificationsClick);
                else
                    _enableDisableNotificationsMenuItem = ToolStripMenuItemWithHandler("Enable notifications", "Enable/disable notifications.", HandleEnableDisableNotificationsClick);

                if (_userNotification.Audio.Setting.IsEnabled)
                    _enableDisableAudioNotificationsMenuItem = ToolStripMenuItemWithHandler("Disable audio notifications", "Enable/disable audio notifications.", HandleEnableDisableAudioNotificationsClick);
                else
                    _enableDisableAudioNotificationsMenuItem = ToolStripMenuItemWithHandler("Enable audio notifications", "Enable/disable audio notifications.", HandleEnableDisableAudioNotificationsClick);

                // Check whether the run-on-startup registry value exists.
                RegistryKey rkApp = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64).OpenSubKey(_registryKey, true);
                // If the Run key cannot be opened, automatic startup counts as off and this branch
                // creates no menu item.
                if (rkApp == null)
                {
                    _isRunOnStartUpEnabled = false;
                }
                else if (rkApp.GetValue(_registryValueName) == null)
                {
                    _isRunOnStartUpEnabled = false;
                    _enableDisableRunOnStartUpMenuItem = ToolStripMenuItemWithHandler("Enable automatic startup", "Enable/disable SmartControl Live on Windows startup.", HandleEnableDisableRunOnStartUpClick);
                }
                else
                {
                    _isRunOnStartUpEnabled = true;
                    _enableDisableRunOnStartUpMenuItem = ToolStripMenuItemWithHandler("Disable automatic startup", "Enable/disable SmartControl Live on Windows startup.", HandleEnableDisableRunOnStartUpClick);
                }

                // The items are added in display order: open the other application, show the
                // window, the two notification switches, pause, automatic startup and Close, with
                // separators between the groups.
                _showSmartControlLiveWindow = ToolStripMenuItemWithHandler("Show SmartControl Live Window", "Shows the SmartControl Live window.", HandleShowSmartControlLiveWindow);
                _openSmartControl = ToolStripMenuItemWithHandler("Open SmartControl", "Opens the SmartControl application.", HandleOpenSmartControl);
                _notifyIcon.ContextMenuStrip.Items.Add(_openSmartControl);

                _notifyIcon.ContextMenuStrip.Items.Add(new ToolStripSeparator());
                _notifyIcon.ContextMenuStrip.Items.Add(_showSmartControlLiveWindow);
                _notifyIcon.ContextMenuStrip.Items.Add(new ToolStripSeparator());
        
                _notifyIcon.ContextMenuStrip.Items.Add(_enableDisableNotificationsMenuItem);
                _notifyIcon.ContextMenuStrip.Items.Add(_enableDisableAudioNotificationsMenuItem);
                _notifyIcon.ContextMenuStrip.Items.Add(new ToolStripSeparator());
                _notifyIcon.ContextMenuStrip.Items.Add(_enableDisableSmartControlLiveMenuItem);

                _notifyIcon.ContextMenuStrip.Items.Add(new ToolStripSeparator());
                _notifyIcon.ContextMenuStrip.Items.Add(_enableDisableRunOnStartUpMenuItem);
                _notifyIcon.ContextMenuStrip.Items.Add(new ToolStripSeparator());
                // Close is not kept in a field, since its text never changes.
                _notifyIcon.ContextMenuStrip.Items.Add(ToolStripMenuItemWithHandler("Close", "Closes SmartControl Live.", HandleCloseApplicationClick));
            }
        }
        #endregion

        #region HandleTrayMenuItems
        /// <summary>
        /// A null handler gives an item that does nothing when clicked; every call in this class
        /// passes one.
        /// </summary>
        private ToolStripMenuItem ToolStripMenuItemWithHandler(string displayText, string tooltipText, EventHandler eventHandler)
        {
            var item = new ToolStripMenuItem(displayText);
            if (eventHandler != null)
            {
                item.Click += eventHandler;
            }
            item.ToolTipText = tooltipText;

            return item;
        }

        /// <summary>
        /// The stored setting is written before the event is raised, so a subscriber that reads it,
        /// such as HandelEnalbeUserEvens, sees the new value.
        /// </summary>
        private void HandleEnableDisableSmartControlLiveClick(object sender, EventArgs e)
        {
            if (_isSmartControlLiveEnabled) // Disable
            {
                _enableDisableSmartControlLiveMenuItem.Text = "Enable SmartControl Live";
                _isSmartControlLiveEnabled = false;
                // Saved with the settings, so the pause is applied again at the next start.
                _setting.SmartControlLive.IsSmartControlDisabled = true;
                if (ShowWarningSign)
                {
                    _notifyIcon.Icon = Properties.Resources.SmartControl_Live_disabled_warning;
                }
                else
                {
                    _notifyIcon.Icon = Properties.Resources.SmartControl_Live_disabled;
                }

                // This class's own HandelDisableUserEvents is a subscriber too, and it repeats the
                // same text and icon updates.
                SystemEvents.GetInstance.DisableUserEvents.Raise(new object());
            }
            else // Enable
            {
                _enableDisableSmartControlLiveMenuItem.Text = "Disable SmartControl Live";
                _isSmartControlLiveEnabled = true;
                _setting.SmartControlLive.IsSmartControlDisabled = false;
                if (ShowWarningSign)
                {
                    _notifyIcon.Icon = Properties.Resources.SmartControl_Live_warning;
                }
                else
                {
                    _notifyIcon.Icon = Properties.Resources.SmartControl_Live;
                }
            
                SystemEvents.GetInstance.EnableUserEvents.Raise(new object());
            }            
        }


        /// <summary>
        /// Enable requests from other publishers are ignored while the user's pause is stored. With
        /// IsSmartControlDisabled true, the text, flag and icon stay as they are.
        /// </summary>
        private void HandelEnalbeUserEvens(Object o)
        {
            // Only enable SmartControl Live if it is not disabled by the user, otherwise stay disabled
            if(_setting.SmartControlLive.IsSmartControlDisabled == false)
            {
                if(_enableDisableSmartControlLiveMenuItem != null)
                    _enableDisableSmartControlLiveMenuItem.Text = "Disable SmartControl Live";

                _isSmartControlLiveEnabled = true;

                if (ShowWarningSign)
                    _notifyIcon.Icon = Properties.Resources.SmartControl_Live_warning;
                else
                    _notifyIcon.Icon = Properties.Resources.SmartControl_Live;
            }      
        }

        /// <summary>
        /// Unlike enabling, this applies unconditionally and leaves the stored setting alone, so a
        /// pause raised from elsewhere is not saved for the next start.
        /// </summary>
        private void HandelDisableUserEvents(Object o)
        {
            if(_enableDisableSmartControlLiveMenuItem != null)
                _enableDisableSmartControlLiveMenuItem.Text = "Enable SmartControl Live";

            _isSmartControlLiveEnabled = false;

            if (ShowWarningSign)
                _notifyIcon.Icon = Properties.Resources.SmartControl_Live_disabled_warning;
            else
                _notifyIcon.Icon = Properties.Resources.SmartControl_Live_disabled;
        }

        /// <summary>
        /// Both the static flag that Notification.Show checks and the user setting are switched, so
        /// balloons stop or resume at once.
        /// </summary>
        private void HandleEnableDisableNotificationsClick(object sender, EventArgs e)
        {
            if (_userNotification.Visual.Setting.IsEnabled)
            {
                _enableDisableNotificationsMenuItem.Text = "Enable notifications";
                Notification.IsEnabled = false;
                _userNotification.Visual.Setting.IsEnabled = false;
            }
            else
            {
                _enableDisableNotificationsMenuItem.Text = "Disable notifications";
                Notification.IsEnabled = true;
                _userNotification.Visual.Setting.IsEnabled = true;
            }
        }

        /// <summary>
        /// The same pairing applies to sound: Notification.IsAudioEnabled gates the player thread
        /// in Notification.Show.
        /// </summary>
        private void HandleEnableDisableAudioNotificationsClick(object sender, EventArgs e)
        {
            if (_userNotification.Audio.Setting.IsEnabled)
            {
                _enableDisableAudioNotificationsMenuItem.Text = "Enable audio notifications";
                Notification.IsAudioEnabled = false;
                _userNotification.Audio.Setting.IsEnabled = false;
            }
            else
            {
                _enableDisableAudioNotificationsMenuItem.Text = "Disable audio notifications";
                Notification.IsAudioEnabled = true;
                _userNotification.Audio.Setting.IsEnabled = true;
            }
        }

        /// <summary>
        /// Reopens the Run key on each click. Turning off deletes the entry, turning on writes it
        /// only if it is absent, and nothing changes when the key cannot be opened. The resulting
        /// flag is then raised, and HandleRunOnStartUpChanged rereads the registry.
        /// </summary>
        private void HandleEnableDisableRunOnStartUpClick(object sender, EventArgs e)
        {
            RegistryKey rkApp = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64).OpenSubKey(_registryKey, true);

            if (_isRunOnStartUpEnabled) // Disable
            {
                if (rkApp != null)
                {
                    rkApp.DeleteValue(_registryValueName);
                    if(_enableDisableRunOnStartUpMenuItem != null)
                        _enableDisableRunOnStartUpMenuItem.Text = "Enable automatic startup";

                    _isRunOnStartUpEnabled = false;
                }
            }
            else // Enable
            {
                if (rkApp != null)
                {
                    // An entry that already exists is left as it is, and the flag and text stay
                    // unchanged.
                    if (rkApp.GetValue(_registryValueName) == null)
                    {
                        rkApp.SetValue(_registryValueName, _registryStringValue);
                        if (_enableDisableRunOnStartUpMenuItem != null)
                            _enableDisableRunOnStartUpMenuItem.Text = "Disable automatic startup";

                        _isRunOnStartUpEnabled = true;
                    }
                }
            }

            // Raised even when nothing changed, carrying the current flag.
            SystemEvents.GetInstance.RunOnStartUpChanged.Raise(_isRunOnStartUpEnabled);
        }

        /// <summary>
        /// Reads the state back from the registry, so the text and flag follow the stored entry
        /// whoever raised the event.
        /// </summary>
        private void HandleRunOnStartUpChanged(bool isRunAtStartUp)
        {
            RegistryKey rkApp = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64).OpenSubKey(_registryKey, true);
            if (rkApp == null)
            {
                _isRunOnStartUpEnabled = false;
            }
            else if (rkApp.GetValue(_registryValueName) == null)
            {
                if(_enableDisableRunOnStartUpMenuItem !=null)
                    _enableDisableRunOnStartUpMenuItem.Text = "Enable automatic startup";

                _isRunOnStartUpEnabled = false;
            }
            else
            {
                if (_enableDisableRunOnStartUpMenuItem != null)
                    _enableDisableRunOnStartUpMenuItem.Text = "Disable automatic startup";

                _isRunOnStartUpEnabled = true;
            }
        }

        /// <summary>
        /// The icon is hidden and disposed before the close event is raised; that event's
        /// subscriber in the application context saves settings and ends the process.
        /// </summary>
        private void HandleCloseApplicationClick(object sender, EventArgs e)
        {
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
            SystemEvents.GetInstance.CloseApplication.Raise(new object());            
        }

        /// <summary>
        /// Shows and restores the window like a left click, but without the minimum size check that
        /// the application context applies.
        /// </summary>
        private void HandleShowSmartControlLiveWindow(object sender, EventArgs e)
        {
            _smartControlLiveWindow.Show();
            _smartControlLiveWindow.Focus();
            _smartControlLiveWindow.WindowState = System.Windows.WindowState.Normal;
        }

        /// <summary>
        /// Starts an executable at a fixed relative path under the parent of this assembly's
        /// folder. For an assembly in C:\Apps\Live, the path is C:\Apps followed by that relative
        /// path. Nothing is started when the folder name comes back empty.
        /// </summary>
        private void HandleOpenSmartControl(object sender, EventArgs e)
        {
            string loc = string.Empty;
            loc = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            if (!String.IsNullOrEmpty(loc))
            {
                loc = Directory.GetParent(loc).FullName + "/SmartControl/SmartControl.exe";
                Process.Start(loc);
            }
        }
        #endregion
    }
}
