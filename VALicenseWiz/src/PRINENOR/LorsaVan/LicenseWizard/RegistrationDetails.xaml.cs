/*
 * Provides a wizard step that lets the user save the registration details to a text file or print
 * them, and records that one of those actions has run. Both paths build the text with
 * Utilities.ExportRegistrationDetailsAsString from RegistryDetails.DicRegValues, keep the returned
 * code in regCode, set _validated, then write regCode to the registry through
 * UpdateUserRegistryDetails. Export runs on a BackgroundWorker whose progress reports open and
 * close a progress dialog, while printing runs on the UI thread through a PrintDocument. The
 * wizard reads the outcome through UpdateDetails, which stays false until an export or print has
 * run.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Drawing.Printing;
using System.Globalization;
using Microsoft.Win32;
using System.IO;
using DwmNative;
using PRINENOR.LorsaVan.LicenseWizard.ProceedureDialog;
using PRINENOR.LorsaVan.LicenseWizardUtility;
using PRINENOR.LorsaVan.LicenseWizard.RegistryManager;

namespace PRINENOR.LorsaVan.LicenseWizard
{
    /// <summary>
    /// Interaction logic for RegistrationDetails.xaml
    /// </summary>
    public partial class RegistrationDetails : UserControl, IWizardComponent
    {
        /// <summary>
        /// Set to true after the export file is written or after a confirmed print, and never
        /// reset, so once either has run UpdateDetails keeps passing.
        /// </summary>
        private bool _validated = false;
        private PrintDocument printDocument = new PrintDocument();
        /// <summary>
        /// Holds the code returned by the last export or print page; UpdateUserRegistryDetails
        /// writes whatever it holds, so it has to be set before that call.
        /// </summary>
        private string regCode = string.Empty;
        /// <summary>
        /// Recreated on each export click; Bw_DoWork reports progress through this field, so it
        /// refers to the latest worker.
        /// </summary>
        BackgroundWorker bw;
        /// <summary>
        /// Created at progress 0 and closed at progress 100; it is null until the first export
        /// starts.
        /// </summary>
        ProgressStatus customProgressDialog;
        public RegistrationDetails()
        {
            InitializeComponent();
        }

        public string KeyText
        {
            get
            {
                return "RegistrationDetails";
            }
        }

        /// <summary>
        /// Returns true in every case, so this step never fails the wizard's validity check; the
        /// gating happens in UpdateDetails.
        /// </summary>
        public bool Validated()
        {
            return true;
        }

        /// <summary>
        /// Returns true only when the registry write succeeds and _validated is already set, which
        /// is why both callers set _validated first. A failed write shows the update message, while
        /// an exception is logged and gives false without the message.
        /// </summary>
        private bool UpdateUserRegistryDetails()
        {
            bool retVal = false;
            try
            {
                if (RegistryDetails.WriteOne_New("Registration code", regCode))
                {
                    retVal = _validated;
                }
                if (!retVal)
                {
                    MessageBox.Show(Messages.msgUpdateUserDetails(), "LorsaVan Registration Wizard", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name,
                    "Exception captured while updating user details", ex);
            }
            return retVal;
        }
        /// <summary>
        /// Shows the update message and returns false until an export or print has set _validated;
        /// it does not look at whether the registry write succeeded.
        /// </summary>
        public bool UpdateDetails()

        {
            if (!_validated)
            {
                MessageBox.Show(Messages.msgUpdateUserDetails(), "LorsaVan Registration Wizard", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            return _validated;
        }

        private void btnExportToFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.SaveFileDialog sf = new Microsoft.Win32.SaveFileDialog();
                sf.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
                sf.FileName = GetRegFileName();
                sf.Filter = Messages.TxtFiles() + " (*.txt)|*.txt|All files (*.*)|*.*";
                // The chosen path goes to the worker as its argument and comes back as e.Result
                // for the completion message; cancelling the dialog starts nothing.
                if (sf.ShowDialog() == true)
                {
                    bw = new BackgroundWorker();
                    bw.WorkerReportsProgress = true;
                    bw.WorkerSupportsCancellation = true;
                    bw.DoWork += Bw_DoWork;
                    bw.ProgressChanged += Bw_ProgressChanged;
                    bw.RunWorkerCompleted += Bw_RunWorkerCompleted;
                    bw.RunWorkerAsync(sf.FileName);
                }
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name,
               "Exception captured while exporting user details", ex);
            }
        }

        private void Bw_DoWork(object sender, DoWorkEventArgs e)
        {
            // Reporting 0 first opens the progress dialog on the UI thread before the file is
            // written.
            bw.ReportProgress(0);
            using (StreamWriter outPutDirectory = new StreamWriter(e.Argument.ToString()))
            {
                StringBuilder strRegDetails = new StringBuilder();
                // The builder receives the text written to the file, and the returned code is kept
                // for the registry write below.
                regCode = Utilities.ExportRegistrationDetailsAsString(ref strRegDetails, RegistryDetails.DicRegValues, true);
                outPutDirectory.WriteLine(strRegDetails);
                // Set before UpdateUserRegistryDetails because that method returns _validated; the
                // file has already been written at this point.
                _validated = true;
                UpdateUserRegistryDetails();
            }
            bw.ReportProgress(100);
            // The path becomes the result so the completion message can name the saved file.
            e.Result = e.Argument.ToString();
        }

        private void Bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == 0)
            {
                customProgressDialog = new ProgressStatus() { };
                // The 100 report raised after the file is written closes this dialog; the null
                // check there covers a dialog that was never created.
                customProgressDialog.ShowDialog();
            }
            if (e.ProgressPercentage == 100)
            {
                if (customProgressDialog != null)
                {
                    customProgressDialog.Close();
                }
            }
        }

        private void Bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            MessageBox.Show(e.Result.ToString() + " " + Messages.msglicenseexport(), "LorsaVan Registration Wizard", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private string GetRegFileName()
        {
            string regFileName = string.Empty;
            try
            {
                // Both keys are required; if either is missing the name stays empty and the save
                // dialog opens with no suggested file name.
                if (RegistryDetails.DicRegValues.ContainsKey("Contact Name") && RegistryDetails.DicRegValues.ContainsKey("Serial Number"))
                {
                    // Spaces are stripped from the contact name and the millisecond is not
                    // zero-padded. For example, contact "Jane Doe" with serial "123" at
                    // millisecond 7 gives LorsaVanRegCode_JaneDoe_123_yyyyMMdd_7.txt.
                    regFileName = "LorsaVanRegCode_" + RegistryDetails.DicRegValues["Contact Name"].Replace(" ", string.Empty) + "_" + RegistryDetails.DicRegValues["Serial Number"] + "_" + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) +
                                            "_" + DateTime.Now.Millisecond + ".txt";
                }
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name,
          string.Empty, ex);
            }
            return regFileName;
        }

        /// <summary>
        /// Raised while printDocument.Print runs; it draws the whole text as one string at 10,10 in
        /// 10-point Arial and never sets HasMorePages, so a single page is printed.
        /// </summary>
        private void BtnPrint_PrintPage(object sender, PrintPageEventArgs e)
        {
            try
            {
                StringBuilder strRegDetails = new StringBuilder();
                // This also refreshes regCode, which the click handler writes to the registry once
                // Print returns.
                regCode = Utilities.ExportRegistrationDetailsAsString(ref strRegDetails, RegistryDetails.DicRegValues, true);
                System.Drawing.Font printFont = new System.Drawing.Font("Arial", 10, System.Drawing.FontStyle.Regular);
                e.Graphics.DrawString(strRegDetails.ToString(), printFont, System.Drawing.Brushes.Black, 10, 10);
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name,
                    "Exception captured while printing user details", ex);
            }
        }

        private void btnPrintToPrinter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                printDocument.PrintPage += BtnPrint_PrintPage;
                System.Windows.Controls.PrintDialog printDialog = new System.Windows.Controls.PrintDialog();
                if (printDialog.ShowDialog() == true)
                {
                    // Print raises PrintPage during this call, so regCode is already set when the
                    // registry write below runs.
                    printDocument.Print();
                    _validated = true;
                    UpdateUserRegistryDetails();
                    MessageBox.Show(Messages.msglicenseprint(), "LorsaVan Registration Wizard", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name, "Exception captured while saving user details", ex);
            }
        }

    }
}
