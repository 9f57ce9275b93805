/*
 * Shows a tray balloon notification and can play a sound alongside it, each gated by the static
 * IsEnabled and IsAudioEnabled flags. Show starts the sound on its own thread, then DoWork copies
 * the text and timeout into shared static fields and starts a background worker, aborting any
 * earlier one. The worker, under a lock, replaces the timer and the tray icon, shows the balloon
 * and starts the timer, whose Elapsed handler hides and disposes the icon. CloseNofication hides
 * and disposes whatever icon is current.
 */
using System;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Forms;
using WMPLib;

namespace SmartControlLive
{
    public static class Notification
    {
        private static NotifyIcon notifyIcon = new NotifyIcon();
        private static object _lock = new object();
        private static String _title;
        private static String _body;
        private static int _time;
        private static System.Timers.Timer _timer;
        private static Thread _thread;

        public static bool IsEnabled { get; set; }
        public static bool IsAudioEnabled { get; set; }


        public static void Show(string title, string body, string audioPath, int time = 2000) 
        {
            // Only an exactly empty path skips the sound; a null path passes this check and
            // becomes an empty URL below.
            if (IsAudioEnabled && audioPath != String.Empty)
            {
                new Thread(() =>
                {
                    WindowsMediaPlayer wmp = new WindowsMediaPlayer();
                    wmp.URL = audioPath ?? "";
                    wmp.controls.play();
                }).Start();
            }

            if(IsEnabled)
            {
                DoWork(title, body, time);
            }
        }

        private static void DoWork(string title, string body, int time) 
        {
            _title = title;
            _body = body;
            _time = time;

            // Only the most recent worker is tracked; the previous one is aborted before the new
            // one starts.
            if (_thread != null) 
            {
                _thread.Abort();
                _thread = null;
            }
            
            _thread = new Thread(DoWorkCore);
            _thread.IsBackground = true;
            _thread.Start();
        }

        private static void DoWorkCore() 
        {
            lock (_lock)
            {
                if (_timer != null) 
                {
                    _timer.Stop();
                    _timer.Close();
                    _timer.Dispose();
                }

                // The icon lives one second longer than the balloon timeout, so a time of 2000
                // gives a 3000 ms interval.
                _timer = new System.Timers.Timer(_time + 1000);
                _timer.Elapsed += TimerElapsed;

                if (notifyIcon != null)
                {
                    notifyIcon.Visible = false;
                    notifyIcon.Dispose();
                }

                Thread.Sleep(300); //To prevent the notification icon being stuck it should be left around 300ms.

                notifyIcon = new NotifyIcon();
                notifyIcon.Visible = true;
                notifyIcon.Icon = Properties.Resources.SmartControl_Live;
                if(_title != null)
                    notifyIcon.BalloonTipTitle = _title;
                if(_body != null)
                    notifyIcon.BalloonTipText = _body;

                try 
                { 
                    // The timer only starts if showing the balloon did not throw; any error
                    // message goes to the console.
                    notifyIcon.ShowBalloonTip(_time);
                    _timer.Start();
                }
                catch (Exception e) 
                {
                    Console.WriteLine(e.Message);
                }
            }
        }

        private static void TimerElapsed(Object sender, ElapsedEventArgs e)
        {
            if (notifyIcon != null)
            {
                // Stopping here keeps the auto-resetting timer from firing again on an icon that
                // is already disposed.
                _timer.Stop();
                notifyIcon.Visible = false;
                notifyIcon.Dispose();
            }
        }

        public static void CloseNofication() 
        {
            if(notifyIcon != null)
            {
                notifyIcon.Visible = false;
                notifyIcon.Dispose();
            }
        }
    }
}
