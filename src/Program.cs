/*
 * Starts the application: it applies the UI settings, shows the splash window, builds the main
 * form and runs it as the message loop. The splash closes once the main form has been shown and
 * the minimum time has passed.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace App.Dle
{
    internal static class Launcher
    {
        /// <summary>
        /// Hauptfenster (<see cref="MainForm"/>) nach vollständigem Laden anzeigen;
        /// das Startfenster (<see cref="SplashForm"/>) mindestens 4 Sekunden lang sichtbar lassen.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            AppSetup.Configure();
            var splash = new SplashForm();
            splash.Show();
            // Paints the splash now, because no message loop runs until Application.Run.
            splash.Refresh();
            var startTime = DateTime.UtcNow;
            MainForm mainForm = new MainForm();
            mainForm.Shown += delegate
            {
                // Milliseconds still owed: shown after 2500 ms leaves a 1500 ms one-shot timer,
                // and 4000 or more closes the splash at once.
                int remaining = 4000 - (int)(DateTime.UtcNow - startTime).TotalMilliseconds;
                if (remaining <= 0)
                {
                    splash.Close();
                    return;
                }
                var timer = new System.Windows.Forms.Timer { Interval = remaining };
                timer.Tick += (sender, args) =>
                {
                    ((System.Windows.Forms.Timer)sender).Stop();
                    splash.Close();
                };
                timer.Start();
            };
            Application.Run(mainForm);
        }
    }
}
