using System;
using System.Reflection;
using System.Text;
using System.Windows;

namespace PRINENOR.Controls.Views
{
    /// <summary>
    /// Shows an error report (the error, the exception message, the program version and the time)
    /// as text the user can copy into a report.
    /// </summary>
    public partial class ErrorReporting : Window, IDisposable
    {
        public ErrorReporting(object owner, string errorMessage, string exceptionMessage)
        {
            InitializeComponent();
            // An owner that is not a Window leaves Owner null.
            Owner = owner as Window;
            Title = errorMessage;

            var report = new StringBuilder();
            report.AppendLine(errorMessage);
            report.AppendLine(exceptionMessage);
            report.AppendLine();
            // GetEntryAssembly can be null, for example in a process started from unmanaged code.
            // The name and version line is then left out.
            Assembly entry = Assembly.GetEntryAssembly();
            if (entry != null)
            {
                report.AppendLine(entry.GetName().Name + " " + entry.GetName().Version);
            }
            report.AppendLine(Environment.OSVersion.ToString());
            // The "u" pattern gives a fixed layout whatever the culture.
            report.AppendLine(DateTime.Now.ToString("u"));
            txtReport.Text = report.ToString();
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Only the close handler is detached here.
        /// </summary>
        public void Dispose()
        {
            btnClose.Click -= OnClose;
        }
    }
}
