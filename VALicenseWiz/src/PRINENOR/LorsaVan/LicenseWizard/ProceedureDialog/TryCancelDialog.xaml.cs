using DwmNative;
using SOLRELIO;
using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;


namespace PRINENOR.LorsaVan.LicenseWizard.ProceedureDialog
{
    /// <summary>
    /// Interaction logic for TryCancelDialog.xaml
    /// </summary>
    public partial class TryCancelDialog : Window
    {
        public TryCancelDialog(string title)
        {
            InitializeComponent();
            this.Title = title;
        }

        #region ##### PassThroughForGlass
        private void windowLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                
                    IntPtr mainWindowPtr = new WindowInteropHelper(this).Handle;
                    HwndSource mainWindowSrc = HwndSource.FromHwnd(mainWindowPtr);
                    mainWindowSrc.CompositionTarget.BackgroundColor = Color.FromArgb(0, 0, 0, 0);

                    System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(mainWindowPtr);
                    float dpiX = g.DpiX;
                    float dpiY = g.DpiY;

                        DwmApi.Margins margins = new DwmApi.Margins();
                        margins.Left = Convert.ToInt32(5 * (dpiX / 96));
                        margins.Right = Convert.ToInt32(5 * (dpiX / 96));
                        margins.Top = Convert.ToInt32(80 * (dpiX / 96));
                        margins.Bottom = Convert.ToInt32((-5) * (dpiX / 96));

                        DwmApi.ExtendFrameIntoClientArea(mainWindowSrc.Handle, ref margins);

                        contentGrid.Background = new SolidColorBrush(Color.FromArgb(128, 255, 255, 255));
                
            }
            catch (DllNotFoundException dExp)
            {
                #region [code]
                Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "DllNotFound exception raised", dExp);
                System.Windows.Application.Current.MainWindow.Background = Brushes.WhiteSmoke;

                #endregion
            }

        }

        #endregion
    }
}
