using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace App.Dle
{
    /// <summary>
    /// Startfenster: rahmenloses, dunkles Fenster mit Titel, Version, Copyright
    /// und einer Lade-Statusanzeige.
    /// </summary>
    public class SplashForm : Form
    {
        /// <summary>
        /// The only control kept as a field, because SetStatus changes its text after construction.
        /// </summary>
        private Label statusLabel;

        public SplashForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            Size = new Size(520, 280);
            BackColor = Color.FromArgb(10, 40, 80);
            ShowInTaskbar = false;
            TopMost = true;

            var version = Assembly.GetExecutingAssembly().GetName().Version;
            var versionText = version != null ? $"Version {version.Major}.{version.Minor:D2}.{version.Build:D2}.{version.Revision:D2}" : "";

            var titleLabel = new Label
            {
                Text = "Durchlauferhitzer (DLE)",
                Font = new Font("Segoe UI", 22F, FontStyle.Bold),
                ForeColor = Color.White,
                AutoSize = true,
                Location = new Point(40, 52)
            };

            var subtitleLabel = new Label
            {
                Text = "Gleichzeitigkeit",
                Font = new Font("Segoe UI", 17F, FontStyle.Regular),
                ForeColor = Color.FromArgb(180, 210, 255),
                AutoSize = true,
                Location = new Point(40, 90)
            };

            var versionLabel = new Label
            {
                Text = versionText,
                Font = new Font("Segoe UI", 9F, FontStyle.Regular),
                ForeColor = Color.FromArgb(140, 175, 220),
                AutoSize = true,
                Location = new Point(41, 126)
            };

            var separator = new Panel
            {
                Location = new Point(40, 160),
                Size = new Size(440, 1),
                BackColor = Color.FromArgb(60, 100, 150)
            };

            var copyrightLabel = new Label
            {
                Text = "© 2026 Musterfirma KG. Alle Rechte vorbehalten.",
                Font = new Font("Segoe UI", 8F, FontStyle.Regular),
                ForeColor = Color.FromArgb(120, 160, 210),
                AutoSize = true,
                Location = new Point(40, 172)
            };

            statusLabel = new Label
            {
                Text = "Wird gestartet …",
                Font = new Font("Segoe UI", 8F, FontStyle.Italic),
                ForeColor = Color.FromArgb(100, 140, 190),
                AutoSize = true,
                Location = new Point(40, 194)
            };

            Controls.AddRange(new Control[] { titleLabel, subtitleLabel, versionLabel, separator, copyrightLabel, statusLabel });
        }

        public void SetStatus(string status)
        {
            // On a calling thread that does not own the window, the call is sent to the UI thread
            // with a blocking Invoke and returns once the text is set there.
            if (InvokeRequired)
            {
                Invoke(new System.Action<string>(SetStatus), status);
                return;
            }
            statusLabel.Text = status;
            // Repaints the label right away, so the new text shows even while the UI thread is
            // busy and not processing paint messages.
            statusLabel.Refresh();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The shape is built in OnLoad, where Width and Height hold the final size. Its four
            // 24 × 24 corner arcs are joined clockwise from the top left.
            using var path = new System.Drawing.Drawing2D.GraphicsPath();
            int radius = 12;
            path.AddArc(0, 0, radius * 2, radius * 2, 180, 90);
            path.AddArc(Width - radius * 2, 0, radius * 2, radius * 2, 270, 90);
            path.AddArc(Width - radius * 2, Height - radius * 2, radius * 2, radius * 2, 0, 90);
            path.AddArc(0, Height - radius * 2, radius * 2, radius * 2, 90, 90);
            path.CloseFigure();
            // The region cuts off the window outside the rounded outline, both for drawing and for
            // mouse input.
            Region = new Region(path);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (var accentBrush = new SolidBrush(Color.FromArgb(0, 120, 215)))
            {
                // Drawn after base.OnPaint, so the 6-pixel strip covers the full height of the
                // left edge above the background.
                e.Graphics.FillRectangle(accentBrush, 0, 0, 6, Height);
            }
        }
    }
}
