using System;
using System.ComponentModel;
using System.Windows;
using SOLRELIO.Localization;
using SOLRELIO.UI;

namespace PRINENOR.Controls
{
    /// <summary>
    /// Modal progress shown while a background worker runs; the owner closes it when the worker
    /// has completed.
    /// </summary>
    public partial class VAProgressWindow : Window, IDisposable
    {
        private BackgroundWorker _Worker;

        public VAProgressWindow(IDPIContainer unityContainer)
        {
            InitializeComponent();
            IResourceProvider resourceProvider = unityContainer.Resolve<IResourceProvider>();
            if (resourceProvider != null)
            {
                Title = resourceProvider.GetString("res_ApplicationTitle");
            }
            // This window is not loaded yet, so it cannot be chosen as its own owner. The search
            // starts from the last entry of Application.Current.Windows.
            Owner = GetOwner();
        }

        /// <summary>
        /// Shows the worker's progress, where it reports any.
        /// </summary>
        public void AttachWorker(BackgroundWorker worker)
        {
            // worker must not be null; it is dereferenced below.
            _Worker = worker;
            // A worker that reports no progress leaves the bar as the XAML sets it.
            if (_Worker.WorkerReportsProgress)
            {
                progressBar.IsIndeterminate = false;
                _Worker.ProgressChanged += OnProgressChanged;
            }
        }

        /// <summary>
        /// Closes the window from any thread.
        /// </summary>
        public void CloseWindow()
        {
            // Close must run on the window's thread. Invoke blocks the caller until it has run.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(CloseWindow));
                return;
            }
            // Only a loaded window is closed, so a call before it is shown does nothing.
            if (IsLoaded)
            {
                Close();
            }
        }

        public void Dispose()
        {
            if (_Worker != null)
            {
                // Removing the handler ends the worker's reference to this window.
                _Worker.ProgressChanged -= OnProgressChanged;
                _Worker = null;
            }
        }

        private void OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar.Value = e.ProgressPercentage;
        }

        private static Window GetOwner()
        {
            if (System.Windows.Application.Current == null)
            {
                return null;
            }
            for (int i = System.Windows.Application.Current.Windows.Count - 1; i >= 0; i--)
            {
                Window window = System.Windows.Application.Current.Windows[i];
                if (window != null && window.IsLoaded && window.IsVisible)
                {
                    return window;
                }
            }
            return null;
        }
    }
}
