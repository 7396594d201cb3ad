using System.Drawing;
using System.Windows.Forms;

namespace App.Dle
{
    internal static class AppSetup
    {
        /// <summary>
        /// Must run before the first form is created, because these settings only take effect for
        /// windows created afterwards.
        /// </summary>
        public static void Configure()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
#if NET
            Application.SetHighDpiMode(HighDpiMode.SystemAware);
            Application.SetDefaultFont(new Font(new FontFamily("Segoe UI"), 9F, FontStyle.Regular, GraphicsUnit.Point));
#endif
        }
    }
}
