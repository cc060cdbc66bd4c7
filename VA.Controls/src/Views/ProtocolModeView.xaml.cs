using System;
using System.Windows;
using Microsoft.Practices.Composite.Events;
using PRINENOR.Controls.ViewModels;
using SOLRELIO.Localization;
using SOLRELIO.Network;
using SOLRELIO.UI;

namespace PRINENOR.Controls.Views
{
    /// <summary>
    /// Asks whether the device's protocol mode may be changed before the parameters are written.
    /// </summary>
    public partial class ProtocolModeView : Window, IDisposable
    {
        public ProtocolModeView(IDPIContainer unityContainer, IEventAggregator eventAggregator, IDevice device, object currentMode)
        {
            InitializeComponent();
            // The device's own resource provider is preferred. The container's is resolved only
            // when the device has none.
            IResourceProvider resourceProvider = device.ResourceProvider ?? unityContainer.Resolve<IResourceProvider>();
            Title = resourceProvider.GetString("res_ApplicationTitle");
            txtMessage.Text = resourceProvider.GetString("res_ChangeProtocolMode");
            btnYes.Content = resourceProvider.GetString("res_Yes");
            btnNo.Content = resourceProvider.GetString("res_No");
            Closed += OnClosed;
            // The question is this dialog: ShowDialog blocks until it closes, and only Yes counts
            // as agreement. No, or closing the window, gives false. A closed window cannot be
            // shown again, so each view asks once.
            ViewModel = new ProtocolModeViewModel(device, currentMode, () => ShowDialog() == true);
        }

        public ProtocolModeViewModel ViewModel { get; private set; }

        private void OnYes(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it and ends ShowDialog
            // with this result.
            DialogResult = true;
        }

        private void OnNo(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void OnClosed(object sender, EventArgs e)
        {
            ViewModel.IsClosed = true;
        }

        public void Dispose()
        {
            Closed -= OnClosed;
            btnYes.Click -= OnYes;
            btnNo.Click -= OnNo;
        }
    }
}
