/*
 * Loads the stored registration code and customer details from RegistryDetails.DicRegValues into
 * this wizard step, and validates the license key typed into four boxes or loaded from a .lic
 * file. Validated runs IsValidLicenseKey. It first tests the key as a trial key against the
 * hardware fragments and an MD5 string, and otherwise as a permanent key checked by CRC, hardware
 * fragments and a hexadecimal feature mask. The hardware values in customerDetails come from
 * PopulateComputerDetails, reached through LoadAwarnessKey, so that step must run before
 * validation can succeed. The key, KeyValues and HDDNo fields are shared state, rebuilt by fixed
 * character indexes in a set order.
 */
using SOLRELIO;
using DwmNative;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using PRINENOR.LorsaVan.LicenseWizard.FeaturesManager;
using PRINENOR.LorsaVan.LicenseWizard.RegistryManager;
using PRINENOR.LorsaVan.LicenseWizardUtility;

namespace PRINENOR.LorsaVan.LicenseWizard.ProceedureDialog
{
    /// <summary>
    /// Interaction logic for EnterLicenseKey.xaml
    /// </summary>
    public partial class DefaultEnterKey : UserControl, IWizardComponent
    {
        /// <summary>
        /// Composed license key: four 8-character blocks joined by single spaces, 35 characters in
        /// all. The Populate methods and the checksum check read it by fixed indexes.
        /// </summary>
        private string key;
        /// <summary>
        /// Feature list decoded from the key's hexadecimal mask. Only LoadLicensedFeatures creates
        /// it, and only when the mask is positive.
        /// </summary>
        private List<Features> FeaturesForTrial;
        /// <summary>
        /// Eight hex digits collected two at a time. PopulateHDDNo1 assigns it, and blocks 2, 3 and
        /// 4 append to it, so those calls must run in that order.
        /// </summary>
        private string KeyValues;
        /// <summary>
        /// Two-character hardware fragments cut from blocks 1 to 3 of a permanent key.
        /// PopulateKeyValues looks for each one inside the matching stored hardware number.
        /// </summary>
        private string HDDNo1;
        private string HDDNo2;
        private string HDDNo3;
        /// <summary>
        /// Customer and computer details filled from the registry and the registration code.
        /// IsKeyFormatCorrect rejects the key while its computer details are null.
        /// </summary>
        private Customer customerDetails = new Customer();
        /// <summary>
        /// Raw registration code read from the registry. It is sliced into the four code boxes.
        /// </summary>
        private string RegCode;

        public DefaultEnterKey()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fixed identifier string for this wizard component.
        /// </summary>
        public string KeyText
        {
            get { return "DefaultEnterKey"; }
        }

        /// <summary>
        /// Has side effects as well as a result: it can show message boxes, write the license state
        /// to the registry and apply features.
        /// </summary>
        public bool Validated()
        {
            return IsValidLicenseKey();
        }

        /// <summary>
        /// Does no work and always reports success.
        /// </summary>
        public bool UpdateDetails()
        {
            return true;
        }

        /// <summary>
        /// Button handler that fills the four key boxes from a license file chosen by the user.
        /// </summary>
        private void OpenLicenseFile(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = Messages.FileFilter + @" (*.lic)|*.lic|All files (*.*)|*.*";
                if (dialog.ShowDialog() == true)
                {
                    // Takes the first line containing the marker. It skips as many characters as
                    // the marker has, counted from the line start, so the value is read correctly
                    // when the marker begins the line.
                    foreach (string line in File.ReadAllLines(dialog.FileName))
                    {
                        if (line.Contains(Messages.LicenseKey))
                        {
                            this.key = line.Substring(Messages.LicenseKey.Length).Trim();
                            break;
                        }
                    }
                    // When no marker line was found and the key field is still empty, the file is
                    // reported as invalid.
                    if (!String.IsNullOrEmpty(this.key))
                    {
                        Dictionary<int, string> text = new Dictionary<int, string>();
                        // GetBlockString fills the dictionary keyed by block number. Only blocks 1
                        // to 4 that are present are copied, so boxes for absent blocks keep their
                        // text.
                        Utilities.GetBlockString(this.key, ref text);
                        if (text.ContainsKey(1))
                        {
                            this.textBoxKey1.Text = text[1];
                        }
                        if (text.ContainsKey(2))
                        {
                            this.textBoxKey2.Text = text[2];
                        }
                        if (text.ContainsKey(3))
                        {
                            this.textBoxKey3.Text = text[3];
                        }
                        if (text.ContainsKey(4))
                        {
                            this.textBoxKey4.Text = text[4];
                        }
                    }
                    else
                    {
                        MessageBox.Show(Messages.InValidLicenseFile, "LorsaVan Registration Wizard", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged; the user sees no message for them.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "", ex);
            }
        }

        /// <summary>
        /// Button handler that loads the registration code and customer data from the registry,
        /// then derives the hardware details.
        /// </summary>
        private void LoadAwarnessKey(object sender, RoutedEventArgs e)
        {
            try
            {
                if (GetRegistrationCode_Values_FromRegistry())
                {
                    // GetRegistrationValues_FromRegistry returns false only after an exception,
                    // and then no message is shown. The error appears when the values load but the
                    // hardware details cannot be derived.
                    if (GetRegistrationValues_FromRegistry() && !PopulateComputerDetails())
                    {
                        MessageBox.Show(Messages.InValidAwarnessKey, "LorsaVan Registration Wizard", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    MessageBox.Show(Messages.InValidAwarnessKey, "LorsaVan Registration Wizard", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "", ex);
            }
        }

        /// <summary>
        /// Splits the stored registration code into the four code boxes. Returns false when the
        /// entry is missing or shorter than 44 characters.
        /// </summary>
        private Boolean GetRegistrationCode_Values_FromRegistry()
        {
            Boolean isValid = false;

            try
            {
                if (RegistryDetails.DicRegValues.ContainsKey("Registration code"))
                {
                    this.RegCode = RegistryDetails.DicRegValues["Registration code"];

                    if (!string.IsNullOrEmpty(this.RegCode) && this.RegCode.Length >= 44)
                    {
                        // Takes characters 0-10, 12-22, 24-34 and 36-43. The characters at 11, 23
                        // and 35 are skipped, and anything past index 43 is ignored.
                        this.textBoxCode1.Text = this.RegCode.Substring(0, 11);
                        this.textBoxCode2.Text = this.RegCode.Substring(12, 11);
                        this.textBoxCode3.Text = this.RegCode.Substring(24, 11);
                        this.textBoxCode4.Text = this.RegCode.Substring(36, 8);
                        isValid = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "", ex);
            }
            return isValid;
        }

        /// <summary>
        /// Copies the customer entries that exist. Missing entries leave the fields unchanged, and
        /// the result is true unless an exception occurs.
        /// </summary>
        private Boolean GetRegistrationValues_FromRegistry()
        {
            Boolean isValid = false;

            try
            {
                //Load data from Registry
                if (RegistryDetails.DicRegValues.ContainsKey("Contact Name"))
                {
                    this.customerDetails.CustomerName = RegistryDetails.DicRegValues["Contact Name"];
                }

                if (RegistryDetails.DicRegValues.ContainsKey("Serial Number"))
                {
                    this.customerDetails.CustomerSerialNo = RegistryDetails.DicRegValues["Serial Number"];
                }

                if (RegistryDetails.DicRegValues.ContainsKey("Company"))
                {
                    this.customerDetails.CustomerCompany = RegistryDetails.DicRegValues["Company"];
                }

                if (RegistryDetails.DicRegValues.ContainsKey("Valid Registration Code"))
                {
                    this.customerDetails.ValidRegistrationCode = RegistryDetails.DicRegValues["Valid Registration Code"];
                }

                // Assigned after "Valid Registration Code", so when both entries exist the
                // registration code value wins.
                if (RegistryDetails.DicRegValues.ContainsKey("Registration code"))
                {
                    this.customerDetails.ValidRegistrationCode = RegistryDetails.DicRegValues["Registration code"];
                }

                if (RegistryDetails.DicRegValues.ContainsKey("Country"))
                {
                    this.customerDetails.CustomerSite = RegistryDetails.DicRegValues["Country"];
                }

                isValid = true;
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "", ex);
            }
            return isValid;
        }

        /// <summary>
        /// Derives three hardware fragments from the code boxes. The parity of the first digit in
        /// box 1 picks the offsets.
        /// </summary>
        private Boolean PopulateComputerDetails()
        {
            Boolean isPopulated = false;
            try
            {
                int val = 0;
                // A first character that is not a digit returns false. An empty box makes
                // Substring throw, which is logged and also returns false.
                if (int.TryParse(this.textBoxCode1.Text.Substring(0, 1), out val))
                {
                    string hdd1 = string.Empty;
                    string hdd2 = string.Empty;
                    string hdd3 = string.Empty;

                    // An even digit such as 4 takes box 1 [5..8], box 2 [4..8] and box 3 [4..8].
                    // An odd digit such as 7 takes box 1 [7..10], box 2 [6..10] and box 3 [6..10],
                    // which fits the 11-character boxes.
                    if (val % 2 == 0)
                    {
                        hdd1 = this.textBoxCode1.Text.Substring(5, 4);
                        hdd2 = this.textBoxCode2.Text.Substring(4, 5);
                        hdd3 = this.textBoxCode3.Text.Substring(4, 5);
                        this.customerDetails.SetComputerDetails(new CustomerComputerDetails(hdd1, hdd2, hdd3));
                    }
                    else
                    {
                        hdd1 = this.textBoxCode1.Text.Substring(7, 4);
                        hdd2 = this.textBoxCode2.Text.Substring(6, 5);
                        hdd3 = this.textBoxCode3.Text.Substring(6, 5);
                        this.customerDetails.SetComputerDetails(new CustomerComputerDetails(hdd1, hdd2, hdd3));
                    }
                    isPopulated = true;
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "", ex);
            }
            return isPopulated;
        }

        /// <summary>
        /// Checks a permanent key. It verifies the checksum, extracts the hardware fragments and
        /// the feature mask, matches the fragments against the stored computer details, then
        /// validates the features.
        /// </summary>
        private Boolean PopulateKeyValues()
        {
            Boolean isValid = false;
            try
            {
                // For example, "AAAAAAAA BBBBBBBB CCCCCCCC DDDDDDDD" has exactly 35 characters.
                // Any other length fails the format check below.
                this.key = this.textBoxKey1.Text + " " + this.textBoxKey2.Text + " " + this.textBoxKey3.Text + " " + this.textBoxKey4.Text;

                if (!string.IsNullOrEmpty(this.key) && this.key.Length == 35)
                {
                    Dictionary<int, string> text = new Dictionary<int, string>();
                    Utilities.GetBlockString(this.key, ref text);

                    // The checksum is tested first, so a mistyped key stops before any hardware
                    // comparison.
                    if (VerifyCheckSumofWholeKey(this.key))
                    {
                        // This order is required: PopulateHDDNo1 resets KeyValues, and the later
                        // steps append to it.
                        if (PopulateHDDNo1())
                        {
                            if (PopulateHDDNo2())
                            {
                                if (PopulateHDDNo3())
                                {
                                    if (PopulateKeyValues_Block4())
                                    {
                                        // Contains accepts the two-character fragment anywhere
                                        // inside the stored hardware number. Any exception here,
                                        // including from absent computer details, is caught below
                                        // and gives false.
                                        if (this.customerDetails.GetComputerDetails().HDDNumber1.Contains(this.HDDNo1))
                                        {
                                            if (this.customerDetails.GetComputerDetails().HDDNumber2.Contains(this.HDDNo2))
                                            {
                                                if (this.customerDetails.GetComputerDetails().HDDNumber3.Contains(this.HDDNo3))
                                                {
                                                    // Passes the whole key and the eight assembled hex
                                                    // digits.
                                                    isValid = LoadLicensedFeatures(this.key, this.KeyValues);
                                                }
                                                else
                                                {
                                                    Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "CustomerComputerDetail.HDDNumber3 not matching");
                                                }
                                            }
                                            else
                                            {
                                                Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "CustomerComputerDetail.HDDNumber2 not matching");
                                            }
                                        }
                                        else
                                        {
                                            Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "CustomerComputerDetail.HDDNumber1 not matching");
                                        }
                                    }
                                    else
                                    {
                                        Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Problem while loading : block 4");
                                    }
                                }
                                else
                                {
                                    Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Problem while loading : block 3");
                                }
                            }
                            else
                            {
                                Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Problem while loading : block 2");
                            }
                        }
                        else
                        {
                            Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Problem while loading : block 1");
                        }
                    }
                    else
                    {
                        Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Problem while checking : CRC");
                    }
                }
                else
                {
                    Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, Messages.InValidLicenseKeyFormat);
                    MessageBox.Show(Messages.InValidLicenseKeyFormat, "LorsaVan Registration Wizard", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (System.Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "", ex);
                isValid = false;
            }
            return isValid;
        }

        /// <summary>
        /// Chooses between the trial path and the permanent path. It records the resulting license
        /// state under "Valid Registration Code".
        /// </summary>
        private Boolean IsValidLicenseKey()
        {
            this.key = this.textBoxKey1.Text + " " + this.textBoxKey2.Text + " " + this.textBoxKey3.Text + " " + this.textBoxKey4.Text;

            if (!string.IsNullOrEmpty(this.key) && this.key.Length == 35)
            {
                Dictionary<int, string> blocks = new Dictionary<int, string>();
                Utilities.GetBlockString(this.key, ref blocks);

                // A key that passes the trial format is treated as a trial key and never reaches
                // the permanent check.
                if (IsKeyFormatCorrect(blocks))
                {
                    bool register = false;
                    // NEW_REGISTRATION or no entry starts the trial. PERMANENT_LICENSE refuses a
                    // trial key. Any other stored value, including TRIAL_STILL_VALID, marks the
                    // trial expired.
                    if (RegistryDetails.DicRegValues.Keys.Contains("Valid Registration Code"))
                    {
                        string val = RegistryDetails.DicRegValues["Valid Registration Code"];
                        if (val.Equals(ValidRegistrationCode.NEW_REGISTRATION.ToString()))
                        {
                            RegistryDetails.WriteOne_New("Valid Registration Code", ValidRegistrationCode.TRIAL_STILL_VALID.ToString());
                            register = true;
                        }
                        else if (val.Equals(ValidRegistrationCode.PERMANENT_LICENSE.ToString()))
                        {
                            MessageBox.Show(Messages.AwarensessKeyWithTrialKey, "LorsaVan Registration Wizard", MessageBoxButton.OK, MessageBoxImage.Error);
                            register = false;
                        }
                        else
                        {
                            RegistryDetails.WriteOne_New("Valid Registration Code", ValidRegistrationCode.TRIAL_EXPIRED.ToString());
                            MessageBox.Show(Messages.TrialExpired, "LorsaVan Registration Wizard", MessageBoxButton.OK, MessageBoxImage.Error);
                            register = false;
                        }
                    }
                    else
                    {
                        RegistryDetails.WriteOne_New("Valid Registration Code", ValidRegistrationCode.TRIAL_STILL_VALID.ToString());
                        register = true;
                    }
                    if (register)
                    {
                        // Features are applied only when the trial was accepted.
                        LorsaVanFeatures.ApplyLicensedFeatures(true, this.customerDetails);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (PopulateKeyValues())
                {
                    RegistryDetails.WriteOne_New("Valid Registration Code", ValidRegistrationCode.PERMANENT_LICENSE.ToString());
                    return true;
                }
                else
                {
                    Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Problem while checking : CRC");
                    MessageBox.Show(Messages.InvalidLicenseKey, "LorsaVan Registration Wizard", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }
            else
            {
                Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, Messages.InValidLicenseKeyFormat);
                MessageBox.Show(Messages.InValidLicenseKeyFormat, "LorsaVan Registration Wizard", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
        }

        /// <summary>
        /// Tests whether the blocks form a trial key. Block 1 is checked against the hardware, and
        /// blocks 2 to 4 against characters of the uppercased MD5 string.
        /// </summary>
        private Boolean IsKeyFormatCorrect(Dictionary<int, string> text)
        {
            bool isValidKey = true;
            int sum = 0;
            var requiredKeys = Utilities.MD5Hash("TRIAL").ToUpper().ToCharArray();
            // Without computer details the key cannot be checked, so false is returned at once.
            if (this.customerDetails != null && this.customerDetails.GetComputerDetails() != null)
            {
                foreach (KeyValuePair<int, string> item in text)
                {
                    if (item.Key == 1)
                    {
                        if (!IsKeyCorrect(item.Value))
                        {
                            Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Validation of Trial License key failed. As it does not belongs to this Computer");
                            isValidKey = false;
                            break;
                        }
                    }
                    else if (!IscontainKey(item.Key, item.Value, sum, requiredKeys))
                    {
                        Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Validation of Trial License key failed.");
                        isValidKey = false;
                        break;
                    }
                    // Advances after every block, including block 1. With blocks enumerated as 1,
                    // 2, 3, 4, blocks 2, 3 and 4 start at offsets 4, 8 and 12.
                    sum += 4;
                }
            }
            else
            {
                Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Registration key is missing.");
                return false;
            }
            return isValidKey;
        }

        /// <summary>
        /// Requires exactly 8 characters. Checks only the odd positions 1, 3, 5 and 7 against the
        /// concatenated hardware numbers.
        /// </summary>
        private Boolean IsKeyCorrect(string val)
        {
            bool isCorrect = true;
            if (val.Length == 8)
            {
                char[] hd = (this.customerDetails.GetComputerDetails().HDDNumber1 + this.customerDetails.GetComputerDetails().HDDNumber2 + this.customerDetails.GetComputerDetails().HDDNumber3).ToCharArray();

                char[] hdc = val.ToCharArray();

                // Each odd position must match the hardware string at the same index or its
                // mirrored index. For example, with hd "ABCDEFGHIJ", position 1 accepts 'B' or
                // hd[8] 'I'.
                for (int i = 1; i < val.Length; i++)
                {
                    if ((i % 2 != 0))
                    {
                        if (hdc[i] != hd[hd.Length - 1 - i] && hdc[i] != hd[i])
                        {
                            isCorrect = false;
                            break;
                        }
                    }
                }
            }
            else
            {
                isCorrect = false;
            }
            return isCorrect;
        }

        /// <summary>
        /// Checks positions 2, 4 and 6 of a block against consecutive characters of reqKeys,
        /// starting at sum. The sum parameter is a copy, so incrementing it does not affect the
        /// caller.
        /// </summary>
        private Boolean IscontainKey(int key, string val, int sum, char[] reqKeys)
        {
            bool isCorrect = true;

            char[] arrSKeys = val.ToCharArray();

            // The first character minus 65 ('A') gives a number whose parity picks the direction.
            // For example, 'C' gives 2, read forward from sum; 'B' gives 1, read backward from the
            // end.
            int cval = arrSKeys[0] - 65;

            // Reads indexes 0 to 6 of val, so val needs at least 7 characters.
            for (int i = 1; i < 8; i++)
            {
                if ((i % 2 == 0))
                {
                    if (cval % 2 == 0)
                    {
                        if (arrSKeys[i] != reqKeys[sum])
                        {
                            isCorrect = false;
                            break;
                        }
                    }
                    else
                    {
                        if (arrSKeys[i] != reqKeys[reqKeys.Length - 1 - sum])
                        {
                            isCorrect = false;
                            break;
                        }
                    }
                    // For block 2 in the forward direction, positions 2, 4 and 6 are compared with
                    // reqKeys[4], [5] and [6].
                    sum++;
                }
            }
            return isCorrect;
        }

        /// <summary>
        /// Splits characters 4-7 of block 1 into a hardware fragment and the first two hex digits
        /// of the mask.
        /// </summary>
        private Boolean PopulateHDDNo1()
        {
            bool hdd = false;
            try
            {
                // A digit at index 0 puts the hardware fragment at 4-5 and the mask digits at 6-7;
                // otherwise the two pairs swap places.
                if (Char.IsNumber(this.key, 0))
                {
                    this.HDDNo1 = this.key.Substring(4, 2);
                    this.KeyValues = this.key.Substring(6, 2);
                }
                else
                {
                    this.HDDNo1 = this.key.Substring(6, 2);
                    this.KeyValues = this.key.Substring(4, 2);
                }
                hdd = true;
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "", ex);
            }
            return hdd;
        }

        private Boolean PopulateHDDNo2()
        {
            bool hdd = false;
            try
            {
                string HDD2val = string.Empty;

                // Index 9 is the start of block 2, after 8 characters and a space, so the same
                // relative offsets apply.
                HDD2val = this.key.Substring(9);

                if (Char.IsNumber(HDD2val, 0))
                {
                    this.HDDNo2 = HDD2val.Substring(4, 2);
                    this.KeyValues = this.KeyValues + HDD2val.Substring(6, 2);
                }
                else
                {
                    this.HDDNo2 = HDD2val.Substring(6, 2);
                    this.KeyValues = this.KeyValues + HDD2val.Substring(4, 2);
                }

                hdd = true;
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "", ex);
            }
            return hdd;
        }

        private Boolean PopulateHDDNo3()
        {
            bool hdd = false;
            try
            {
                string HDD3val = string.Empty;

                // Index 18 is the start of block 3.
                HDD3val = this.key.Substring(18);

                if (Char.IsNumber(HDD3val, 0))
                {
                    this.HDDNo3 = HDD3val.Substring(4, 2);
                    this.KeyValues = this.KeyValues + HDD3val.Substring(6, 2);
                }
                else
                {
                    this.HDDNo3 = HDD3val.Substring(6, 2);
                    this.KeyValues = this.KeyValues + HDD3val.Substring(4, 2);
                }

                hdd = true;
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "", ex);
            }
            return hdd;
        }

        /// <summary>
        /// Appends the last two mask digits, taken from positions 4-5 of block 4.
        /// </summary>
        private Boolean PopulateKeyValues_Block4()
        {
            bool hdd = false;
            try
            {
                // Characters 31-32 sit just before the two checksum characters at 33-34.
                this.KeyValues = this.KeyValues + this.key.Substring(31, 2);

                hdd = true;
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "", ex);
            }
            return hdd;
        }

        /// <summary>
        /// Compares the last two characters of the key with the CRC of the first 33.
        /// </summary>
        private Boolean VerifyCheckSumofWholeKey(string key)
        {
            bool crc = false;

            try
            {
                // The checked range includes the separating spaces, so a key with different
                // spacing fails.
                var keys = key.Substring(0, 33);
                var actualcrc = key.Substring(33, 2);
                var bytes = Encoding.UTF8.GetBytes(keys);
                // Formatted as uppercase hex and padded to two digits. For example, a CRC of 10
                // becomes "0A", so lowercase checksum characters in the key never match.
                var calCrc = CRCCalc.CalculateCRC(bytes).ToString("X").PadLeft(2, '0');
                if (calCrc.Equals(actualcrc))
                {
                    crc = true;
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "", ex);
            }

            return crc;
        }

        /// <summary>
        /// Turns the hex mask into a feature list and asks LorsaVanFeatures to validate it for this
        /// customer.
        /// </summary>
        private Boolean LoadLicensedFeatures(string key, string hex)
        {
            bool registered = false;
            try
            {
                // For example, "0000002A" parses as 42. An eight-digit value with the top bit set
                // parses as a negative number, and non-hex characters throw and give false.
                Int64 jj = System.Convert.ToInt32(hex, 16);

                // A zero or negative mask leaves FeaturesForTrial unchanged.
                if (jj > 0)
                {
                    this.FeaturesForTrial = new List<Features>();
                    Utilities.GetLicensedFeatures(jj, ref this.FeaturesForTrial);
                }

                // While the list is still null, no validation runs and the result stays false.
                if (this.FeaturesForTrial != null)
                {
                    registered = LorsaVanFeatures.ValidateFeatures(key, this.FeaturesForTrial, this.customerDetails, true);
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "", ex);
            }
            return registered;
        }
    }
}
