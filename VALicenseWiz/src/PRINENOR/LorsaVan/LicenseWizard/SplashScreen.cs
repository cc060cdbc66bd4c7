using System.Drawing;
using System.Windows.Forms;
using PRINENOR.LorsaVan.LicenseWizardUtility;

namespace PRINENOR.LorsaVan.LicenseWizard
{
    /// <summary>
    /// Splash window shown while the wizard starts stand-alone.
    /// </summary>
    public class SplashScreen : Form
    {
        public SplashScreen()
        {
            // With no border there is no caption or close button, so the code that shows this form
            // has to close it.
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ShowInTaskbar = false;
            this.Size = new Size(360, 120);
            this.BackColor = Color.White;

            Label label = new Label();
            // The label fills the 360 x 120 form and centres the text both ways.
            label.Dock = DockStyle.Fill;
            label.TextAlign = ContentAlignment.MiddleCenter;
            label.Font = new Font(FontFamily.GenericSansSerif, 12f);
            label.Text = GlobalText.LIC_WIZ_SPLASH_TEXT;
            this.Controls.Add(label);
        }
    }
}
