/*
 * A startup window whose Dispose only closes it, so CreateShell can release it once the shell is
 * shown.
 */
using System;
using System.Windows;

namespace PRINENOR
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen : Window, IDisposable
    {
        public SplashScreen()
        {
            InitializeComponent();
        }

        #region IDisposable Members

        public void Dispose()
        {
            this.Close();
        }

        #endregion
    }
}
