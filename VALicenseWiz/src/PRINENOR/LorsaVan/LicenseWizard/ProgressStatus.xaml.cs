using System.Windows;

namespace PRINENOR.LorsaVan.LicenseWizard
{
    /// <summary>
    /// Modal "please wait" window shown while the registration details are exported.
    /// </summary>
    public partial class ProgressStatus : Window
    {
        /// <summary>
        /// Layout and text come from the XAML. This class adds no behaviour.
        /// </summary>
        public ProgressStatus()
        {
            InitializeComponent();
        }
    }
}
