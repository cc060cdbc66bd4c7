using DwmNative;
using SOLRELIO;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using PRINENOR.LorsaVan.LicenseWizard.RegistryManager;
using PRINENOR.LorsaVan.LicenseWizard.FeaturesManager;
using PRINENOR.LorsaVan.LicenseWizard.Help;

namespace PRINENOR.LorsaVan.LicenseWizard.ProceedureDialog
{
    /// <summary>
    /// Interaction logic for MainShell.xaml
    /// </summary>
    public partial class MainShell : Window
    {
        #region [Members]
        TryCancelDialog _TryCancel;

        delegate void WizardAction();

        // Components that are used by this class for navigation
        IWizardComponent _IntroductionComponent;
        IWizardComponent _ResultsComponent;
        IWizardComponent _EnterKeyComponent;
        IWizardComponent _UserDetailsComponent;
        IWizardComponent _OrderDetailsComponent;
        IWizardComponent _RegistrationDetailsComponent;
        IWizardComponent _UIRegistrationDetailsComponent;
        IWizardComponent _RegistrationOptionsComponent;
        IWizardComponent _UploadDetailsToServerComponent;
        IWizardComponent _FinishNewLicenseDetailsComponent;
        IWizardComponent _FinishTemporaryLicenseDetailsComponent;
        IWizardComponent _FinishEnterLicenseDetailsComponent;
        IWizardComponent _TemporaryLicenseComponent;
        IWizardComponent _LicenseLoadedDetailsComponent;

        IWizardComponent _CurrentComponent;

        // Whether the window may close without asking the user
        bool _IsCancelAllowed = false;
        // Set when the wizard has finished and may close without asking
        bool _DidUserCancel = false;

        #endregion [Members]

        #region [Constructor]

        public MainShell(
            string title,
            IWizardComponent introductionComponent,
            IWizardComponent enterKeyComponent,
            IWizardComponent userDetailsComponent,
            IWizardComponent orderDetails,
            IWizardComponent registrationDetailsComponents,
            IWizardComponent temporaryLicenseComponents,
            IWizardComponent finishNewLicenseDetailsComponents,
            IWizardComponent finishTemporaryLicenseComponents,
            IWizardComponent finishEnterLicenseDetailsComponents,
            IWizardComponent licenseLoadedDetailsComponents,
            IWizardComponent uiRegistrationDetails,
            IWizardComponent uploadDetailsToServer)
        {
            InitializeComponent();
            this.Title = title + " " + Assembly.GetExecutingAssembly().GetName().Version;

            _TryCancel = new TryCancelDialog(title);


            // Check for required components
            if (introductionComponent == null ||
                enterKeyComponent == null ||
                userDetailsComponent == null ||
                orderDetails == null ||
                registrationDetailsComponents == null ||
                finishNewLicenseDetailsComponents == null ||
                finishTemporaryLicenseComponents == null ||
                finishEnterLicenseDetailsComponents == null ||
                licenseLoadedDetailsComponents == null || 
                uiRegistrationDetails == null ||
                uploadDetailsToServer == null
                )
            {
                throw new Exception(
                    "NULL IWizardComponent or empty configuration components list passed to initialization of WizardDialog");
            }

            _IntroductionComponent = introductionComponent;
            _UserDetailsComponent = userDetailsComponent;
            _OrderDetailsComponent = orderDetails;
            _RegistrationDetailsComponent = registrationDetailsComponents;
            _FinishNewLicenseDetailsComponent = finishNewLicenseDetailsComponents;
            _LicenseLoadedDetailsComponent = licenseLoadedDetailsComponents;
            _FinishEnterLicenseDetailsComponent = finishEnterLicenseDetailsComponents;
            _FinishTemporaryLicenseDetailsComponent = finishTemporaryLicenseComponents;
            _EnterKeyComponent = enterKeyComponent;
            _TemporaryLicenseComponent = temporaryLicenseComponents;
            _UIRegistrationDetailsComponent = uiRegistrationDetails;
            _UploadDetailsToServerComponent = uploadDetailsToServer;

            wizardHost.Children.Add((UserControl)introductionComponent);
            _CurrentComponent = introductionComponent;
        }

        #endregion [Constructor]


        #region [Window Event Handling]

        private void windowClosed(object sender, RoutedEventArgs e)
        {
            try
            {
                #region [code]
                RegistryDetails.Read();
                LorsaVanFeatures.TryLoadRequestedFeatures();
                #endregion
            }
            catch (DllNotFoundException dExp)
            {
                #region [code]
                Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "DllNotFound exception raised", dExp);
                System.Windows.Application.Current.MainWindow.Background = Brushes.WhiteSmoke;
                backgroundGrid.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));               

                #endregion
            }
        }

        private void previousButton_Click(object sender, RoutedEventArgs e)
        {
            // Set the new current component
            _CurrentComponent = getPreviousComponent(_CurrentComponent);
            wizardHost.Children.RemoveAt(0);

            // Add it to the client area
            wizardHost.Children.Add((UserControl)_CurrentComponent);

            // Update the buttons type
            updateButtonsType();
        }

        private void nextButton_Click(object sender, RoutedEventArgs e)
        {
            // Let the current component know it is being changed so
            // it can finish what it is doing (such as a long computation)
            // and decide if it likes everything it should set before moving on.
            if (_CurrentComponent.Validated())
            {
                if (_CurrentComponent.UpdateDetails())
                {
                    // Set the new current component
                    _CurrentComponent = getNextComponent(_CurrentComponent);
                    if (_CurrentComponent != null)
                    {
                        // Get a new page (and clear the old one)
                        wizardHost.Children.RemoveRange(0, wizardHost.Children.Count);
                        // Add the new customized page to the client area
                        wizardHost.Children.Add((UserControl)_CurrentComponent);
                        // Update the buttons type
                        updateButtonsType();
                    }

                }
                else
                {
                    Log.Debug(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "_currentComponent.UpdateDetails failed");
                }
            }
            else
            {
                Log.Debug(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "_currentComponent.Validated failed");
            }
        }

        private void helpButton_Click(object sender, RoutedEventArgs e)
        {
            if (_CurrentComponent == _FinishNewLicenseDetailsComponent)
            {
                _DidUserCancel = true;
                this.Close();
            }
            else if (_CurrentComponent == _FinishEnterLicenseDetailsComponent)
            {
                _DidUserCancel = true;
                this.Close();
            }
            else if(_CurrentComponent == _FinishTemporaryLicenseDetailsComponent)
            {
                _DidUserCancel = true;
                this.Close();
            }
            else
            {
                HelpProvider.ShowHelp("LicenseWizard");
            }
        }

        private void updateButtonsType()
        {
            try
            {
                #region [code]
                #region [CurrentComponent]

                // Is this the first component in the wizard pages
                if (_CurrentComponent == _IntroductionComponent)
                {
                    backButton.IsEnabled = false;
                    nextButton.IsEnabled = false;
                    primaryButton.IsEnabled = false;
                    primaryButton.Content = Messages.G();
                }
                else if (_CurrentComponent == _UserDetailsComponent)
                {
                    backButton.IsEnabled = true;
                    nextButton.IsEnabled = true;
                    primaryButton.IsEnabled = false;
                    primaryButton.Content = Messages.G();

                }
                else if (_CurrentComponent == _OrderDetailsComponent)
                {
                    backButton.IsEnabled = true;
                    nextButton.IsEnabled = true;
                    primaryButton.IsEnabled = false;
                    primaryButton.Content = Messages.G();
                }
                else if (_CurrentComponent == _RegistrationDetailsComponent)
                {
                    backButton.IsEnabled = true;
                    nextButton.IsEnabled = true;
                    primaryButton.IsEnabled = false;
                    primaryButton.Content = Messages.G();
                }
                else if (_CurrentComponent == _FinishNewLicenseDetailsComponent)
                {
                    backButton.IsEnabled = false;
                    nextButton.IsEnabled = false;
                    primaryButton.IsEnabled = true;
                    primaryButton.Content = Messages.kv();
                }
                else if (_CurrentComponent == _FinishEnterLicenseDetailsComponent)
                {
                    backButton.IsEnabled = false;
                    nextButton.IsEnabled = false;
                    primaryButton.IsEnabled = true;
                    primaryButton.Content = Messages.kv();
                }
                else if (_CurrentComponent == _FinishTemporaryLicenseDetailsComponent)
                {
                    backButton.IsEnabled = false;
                    nextButton.IsEnabled = false;
                    primaryButton.IsEnabled = true;
                    primaryButton.Content = Messages.kv();
                }
                else if (_CurrentComponent == _TemporaryLicenseComponent)
                {
                    if((_TemporaryLicenseComponent as TemporaryLicense).IsFileUploadedToServer)
                    {
                        backButton.IsEnabled = false;
                    }
                    else
                    {
                        backButton.IsEnabled = true;
                    }
                    
                    nextButton.IsEnabled = true;
                    primaryButton.IsEnabled = false;
                    primaryButton.Content = Messages.G();
                }
                else
                {
                    backButton.IsEnabled = true;
                    nextButton.IsEnabled = true;
                    primaryButton.IsEnabled = false;
                    primaryButton.Content = Messages.G();
                }

                #endregion
                #endregion
            }
            catch (Exception exp)
            {
                Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "", exp);
            }
        }

        #region [HELPER]

        private IWizardComponent getNextComponent(IWizardComponent currentComponent)
        {
            #region [code]
            if (_CurrentComponent == _ResultsComponent)
            {
                return null;
            }
            else if (_CurrentComponent == _UserDetailsComponent)
            {
                return _OrderDetailsComponent;
            }
            else if (_CurrentComponent == _UIRegistrationDetailsComponent)
            {
                if((_CurrentComponent as UIRegistrationDetails).chkRegPc1.IsChecked == true)
                {
                    (_UploadDetailsToServerComponent as UploadDetailsToServer).IsLicenseForRemote = true;
                }
                else
                {
                    (_UploadDetailsToServerComponent as UploadDetailsToServer).IsLicenseForRemote = false;
                }

                return _UploadDetailsToServerComponent;
            }
            else if(_CurrentComponent == _UploadDetailsToServerComponent)
            {
                var uploadToServerTemp = _CurrentComponent as UploadDetailsToServer;
                (_TemporaryLicenseComponent as TemporaryLicense).IsRemoteSystem = uploadToServerTemp.IsLicenseForRemote;
                (_TemporaryLicenseComponent as TemporaryLicense).LoadUserDetailsToServer();
                return _TemporaryLicenseComponent;
            }
            else if (_CurrentComponent == _OrderDetailsComponent)
            {
                return _RegistrationDetailsComponent;
            }
            else if (_CurrentComponent == _RegistrationDetailsComponent)
            {
                return _FinishNewLicenseDetailsComponent;
            }
            else if (_CurrentComponent == _EnterKeyComponent)
            {
                return _LicenseLoadedDetailsComponent;
            }
            else if (_CurrentComponent == _LicenseLoadedDetailsComponent)
            {
                return _FinishEnterLicenseDetailsComponent;
            }
            else if (_CurrentComponent == _TemporaryLicenseComponent)
            {
                return _FinishTemporaryLicenseDetailsComponent;
            }
            else
            {
                return _IntroductionComponent;
            }
            #endregion
        }

        private IWizardComponent getPreviousComponent(IWizardComponent currentComponent)
        {
            #region [code]
            if (_CurrentComponent == _IntroductionComponent)
            {
                return null;
            }
            else if (_CurrentComponent == _OrderDetailsComponent)
            {
                return _UserDetailsComponent;
            }
            else if (_CurrentComponent == _RegistrationDetailsComponent)
            {
                return _OrderDetailsComponent;
            }
            else if (_CurrentComponent == _FinishNewLicenseDetailsComponent)
            {
                return _RegistrationDetailsComponent;
            }
            else if (_CurrentComponent == _LicenseLoadedDetailsComponent)
            {
                return _EnterKeyComponent;
            }
            else if (_CurrentComponent == _FinishEnterLicenseDetailsComponent)
            {
                return _LicenseLoadedDetailsComponent;
            }
            else if (_CurrentComponent == _FinishTemporaryLicenseDetailsComponent)
            {
                return _TemporaryLicenseComponent;
            }
            else if(_CurrentComponent == _UploadDetailsToServerComponent)
            {
                return _UIRegistrationDetailsComponent;
            }
            else if(_CurrentComponent == _RegistrationOptionsComponent)
            {
                return _UIRegistrationDetailsComponent;
            }
            else if (_CurrentComponent == _TemporaryLicenseComponent)
            {
                return _UploadDetailsToServerComponent;
            }
            else
            {
                return _IntroductionComponent;
            }
            #endregion
        }

        #endregion [HELPER]

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                #region [code]
                if (_DidUserCancel)
                {
                    _IsCancelAllowed = true;
                    this.Close();
                }
                else
                {
                    if (MessageBox.Show(this, "Are you sure you want to cancel this wizard?",
                        "LorsaVan Registration Wizard", MessageBoxButton.YesNo,
                        MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        _IsCancelAllowed = true;
                        this.Close();
                    }
                }
                #endregion
            }
            catch (Exception exp)
            {
                Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "", exp);
            }
        }

        private void mainShellClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                #region [code]
                if (!_IsCancelAllowed)
                {
                    // Ask the user to make sure she wants to close now
                    if (!_DidUserCancel)
                    {
                        if (MessageBox.Show(this, "Are you sure you want to cancel this wizard?",
                            "LorsaVan Registration Wizard", MessageBoxButton.YesNo,
                            MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                        {
                            e.Cancel = true;
                        }
                        else
                        {
                            e.Cancel = false;
                        }
                    }
                }
                else
                {
                    // Ok to close
                    e.Cancel = false;
                }
                #endregion
            }

            catch (Exception exp)
            {
                Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "", exp);
            }
        }

        private void TryToClose()
        {
            MessageBox.Show(this, "Error while cancelling wizard...\r\n\r\nEither the operation " +
             "cannot be cancelled or the process cannot be terminated at this time; " +
             "\r\n\r\ncheck the user documentation for more information.",
             "LorsaVan Registration Wizard", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
        }

        #endregion [Event Handling]
        #region [Properties]
        public IWizardComponent IntroductionComponent
        {
            get { return _IntroductionComponent; }
        }

        public IWizardComponent ResultsComponent
        {
            get { return _ResultsComponent; }
        }

        public string HeaderTitle
        {
            get { return headerLabel.Content.ToString(); }
            set { headerLabel.Content = value; }
        }
        #endregion [Properties]

        private void UpdateDetails(object sender, RoutedEventArgs e)
        {
            try
            {
                #region [code]
                Button RegButton = e.OriginalSource as Button;
                if (RegButton != null)
                {
                    if (RegButton.Content.Equals(Messages.e()))
                    {
                        _CurrentComponent = _EnterKeyComponent;
                    }
                    else if (RegButton.Content.Equals(Messages.r()))
                    {
                        _CurrentComponent = _UserDetailsComponent;
                    }
                    else if (RegButton.Content.Equals(Messages.T()))
                    {
                        _CurrentComponent = _OrderDetailsComponent;
                    }
                    else if (RegButton.Content.Equals(Messages.w()))
                    {
                        _CurrentComponent = _RegistrationDetailsComponent;
                    }
                    else if (RegButton.Content.Equals(Messages.f()))
                    {
                        _CurrentComponent = _FinishNewLicenseDetailsComponent;
                    }
                    // Opens UIRegistrationDetails Page.
                    else if (RegButton.Content.Equals(Messages.aa()))
                    {
                        (_UIRegistrationDetailsComponent as UIRegistrationDetails).radioBtnRegPc1.IsChecked = true;
                        (_UIRegistrationDetailsComponent as UIRegistrationDetails).radioBtnRegPc1.IsEnabled = true;
                        (_UIRegistrationDetailsComponent as UIRegistrationDetails).radioBtnRegPc1.Visibility = System.Windows.Visibility.Visible;

                        (_UIRegistrationDetailsComponent as UIRegistrationDetails).chkRegPc1.IsChecked = false;
                        (_UIRegistrationDetailsComponent as UIRegistrationDetails).chkRegPc1.IsEnabled = false;
                        (_UIRegistrationDetailsComponent as UIRegistrationDetails).chkRegPc1.Visibility = System.Windows.Visibility.Collapsed;

                        (_UIRegistrationDetailsComponent as UIRegistrationDetails).tbRegisterAsDetails.Visibility = System.Windows.Visibility.Collapsed;
                        (_UIRegistrationDetailsComponent as UIRegistrationDetails).tbRegisterPcDetails.Visibility = System.Windows.Visibility.Visible;

                        (_UIRegistrationDetailsComponent as UIRegistrationDetails).LoadRegistryData();
                        _CurrentComponent = _UIRegistrationDetailsComponent;
                        RegistryDetails.DicRegValues["Registration Type"] = Messages.aa();
                    }
                    // Opens UIRegistrationDetails Page.
                    else if (RegButton.Content.Equals("Registration for a Different PC"))
                    {
                        (_UIRegistrationDetailsComponent as UIRegistrationDetails).radioBtnRegPc1.IsChecked = false;
                        (_UIRegistrationDetailsComponent as UIRegistrationDetails).radioBtnRegPc1.IsEnabled = false;
                        (_UIRegistrationDetailsComponent as UIRegistrationDetails).radioBtnRegPc1.Visibility = System.Windows.Visibility.Collapsed;

                        (_UIRegistrationDetailsComponent as UIRegistrationDetails).chkRegPc1.IsChecked = true;
                        (_UIRegistrationDetailsComponent as UIRegistrationDetails).chkRegPc1.IsEnabled = true;
                        (_UIRegistrationDetailsComponent as UIRegistrationDetails).chkRegPc1.Visibility = System.Windows.Visibility.Visible;

                        (_UIRegistrationDetailsComponent as UIRegistrationDetails).tbRegisterAsDetails.Visibility = System.Windows.Visibility.Visible;
                        (_UIRegistrationDetailsComponent as UIRegistrationDetails).tbRegisterPcDetails.Visibility = System.Windows.Visibility.Collapsed;
                        _CurrentComponent = _UIRegistrationDetailsComponent;
                    }
                    // Get a new page (and clear the old one)
                    wizardHost.Children.RemoveRange(0, wizardHost.Children.Count);
                    // Add the new customized page to the client area
                    wizardHost.Children.Add((UserControl)_CurrentComponent);
                    // Update the buttons type
                    updateButtonsType();
                }
                #endregion
            }
            catch (Exception exp)
            {
                Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "", exp);
            }
        }
    }
}
