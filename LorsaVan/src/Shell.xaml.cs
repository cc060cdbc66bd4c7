using System;
using System.Windows;

namespace PRINENOR
{
    /// <summary>
    /// The main window. Its title, refresh and close come from ShellViewModel; a change of size is
    /// published to the views through the view model.
    /// </summary>
    public partial class Shell : Window
    {
        private readonly ShellViewModel _ViewModel;

        public Shell(ShellViewModel viewModel)
        {
            InitializeComponent();
            _ViewModel = viewModel;
            DataContext = viewModel;
            viewModel.Refresh += OnRefresh;
            viewModel.Close += OnClose;
            SizeChanged += OnSizeChanged;
            Closed += OnClosed;
        }

        /// <summary>
        /// Started as a DTM from an FDT frame.
        /// </summary>
        public bool IsFDT
        {
            get { return _ViewModel.IsFDT; }
            set { _ViewModel.IsFDT = value; }
        }

        private void OnRefresh()
        {
            // Queued to the window's dispatcher, so the view model may raise Refresh from any
            // thread without waiting for the redraw.
            Dispatcher.BeginInvoke(new Action(() => { InvalidateVisual(); UpdateLayout(); }));
        }

        private void OnClose()
        {
            // Queued rather than called, so the Close event returns before the window starts
            // closing, whichever thread raised it.
            Dispatcher.BeginInvoke(new Action(Close));
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            _ViewModel.UpdateControlEventPublish();
        }

        private void OnClosed(object sender, EventArgs e)
        {
            // Handlers are removed before Dispose, so the view model keeps no reference back to
            // the closed window.
            _ViewModel.Refresh -= OnRefresh;
            _ViewModel.Close -= OnClose;
            SizeChanged -= OnSizeChanged;
            _ViewModel.Dispose();
        }
    }
}
