/*
 * Entry point that allows one running instance per named mutex. The first process runs the tray
 * application context on an STA thread, while any later process only shows a warning and returns.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using Application = System.Windows.Forms.Application;
using MessageBox = System.Windows.MessageBox;

namespace SmartControlLive
{
    public class Program
    {
        [STAThread]
        private static void Main()
        {
            const string appName = "Evremex SmartControl Live: 34E96744-9900-4CC7-9852-D3AECA2D8F5C";
            using (var mutex = new Mutex(false, appName, out bool newMutexCreated))
            {
                // False when another process has already created a mutex under the same name.
                if (newMutexCreated)
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    try
                    {
                        Application.Run(new SmartControlLiveApplicationContext());
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("SmartControl Live has crashed.\nIf this issue persists, please contact Evremex Support at:\n\nsupport@vendor.example", "SmartControl Live", MessageBoxButton.OK, MessageBoxImage.Error);
                        // After the error box the exception is rethrown unchanged, so the process
                        // still ends with it.
                        throw;
                    }
                }
                else
                {
                    MessageBox.Show("An instance of SmartControl Live is already running. Please check the system tray (far right corner of taskbar).", "SmartControl Live", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

            }
        }
    }
}
