/*
 * Builds the licence wizard's feature table from the locally stored licence, and formats requested
 * features as a hex string. CheckLicense clears the shared table and calls IsLorsaVanLicensed.
 * That method reads the licence through a ClientSideValidator, fills the Customer from its
 * property bag, turns product-feature properties into Yes/No rows and pads in the reserved
 * features. On a trial it also runs ApplyLicensedFeatures, which passes through ValidateFeatures
 * to validateKey and the validation service. The static lists are shared by all these methods and
 * rebuilt by several of them, so the last writer decides what GetTagCount and callers see.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using PRINENOR.LorsaVan.LicenseWizardUtility;
using System.Reflection;
using ZenvoRix.InstallKey.ClientSide;
using ZenvoRix.InstallKey.Common;


namespace PRINENOR.LorsaVan.LicenseWizard.FeaturesManager
{
    public class LorsaVanFeatures
    {
        /// <summary>
        /// Display rows of feature name and status. Rebuilt by CheckLicense and IsLorsaVanLicensed,
        /// and read by GetTagCount.
        /// </summary>
        public static List<FeaturesStatus> _listOfLicensedFeatures = new List<FeaturesStatus>();
        /// <summary>
        /// Features that get a "No" row when the licence gives them none. It stays null until
        /// AddReservedFeatures runs; IsLorsaVanLicensed calls that method itself before looping
        /// over the list.
        /// </summary>
        internal static List<Features> listOfFeaturesReserved;
        /// <summary>
        /// Features picked for a request and summed by GetFeaturesString; TryLoadRequestedFeatures
        /// and IsLorsaVanLicensed both reset it to empty.
        /// </summary>
        internal static List<Features> FeatureSelection;
        private const string ProductName = "LorsaVan";
        private const string KeysetName = "LorsaVan";
        private const string PkString = "YOUR_PK_STRING";
        private const string ServerKey = "YOUR_SERVER_KEY";
        private const string url = "http://localhost/InstallKeyWeb/Validator.svc";
        /// <summary>
        /// Result of the last GetFeaturesString call; it is cleared at the start of each call, so
        /// any failure yields an empty string.
        /// </summary>
        private static string featuresString = String.Empty;

        /// <summary>
        /// Replaces the reserved list with a new list of ten features on each call, so entries
        /// never accumulate across calls.
        /// </summary>
        static internal bool AddReservedFeatures()
        {
            bool returnValue=false;
            try
            {
                listOfFeaturesReserved = new List<Features>();
                listOfFeaturesReserved.Add(Features.FACTORY);
                listOfFeaturesReserved.Add(Features.MODBUS_TCP_IP);
                listOfFeaturesReserved.Add(Features.STANDARD_DEFAULT_FEATURES);
                listOfFeaturesReserved.Add(Features.HART_MODEM);
                listOfFeaturesReserved.Add(Features.HART_MUX);
                listOfFeaturesReserved.Add(Features.TAG_UNLIMITED);
                listOfFeaturesReserved.Add(Features.DATABASE_WITH_SQL_SERVER);
                listOfFeaturesReserved.Add(Features.IS_DORTATRO);
                listOfFeaturesReserved.Add(Features.ADVANCED);
                listOfFeaturesReserved.Add(Features.SERVICE);
            }
            catch (Exception ex)
            {
                // The log source is assembly name, declaring class and method name, logged with
                // the managed thread id; the other catch blocks log the same way.
                SOLRELIO.Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "", ex);
            }
            return returnValue;
        }

        /// <summary>
        /// Decodes a fixed binary features code into a feature list and hands it, with the fixed
        /// outOFFeatures string, to ValidateFeatures, which rebuilds the shared table and asks the
        /// service. The outcome is not returned, and exceptions are only logged.
        /// </summary>
        internal static void ApplyLicensedFeatures(bool showMessage, Customer currentUser)
        {
            try
            {
                string OutOFFeatures = "00000000 00000000 00000000 00000000";
                string bin_FeaturesCode = "111110111111";
                List<Features> licensedFeaturesFromString = null;
                // Parsed as base 2: "111110111111" is 2048+1024+512+256+128+32+16+8+4+2+1 = 4031
                // (0xFBF). A non-binary character throws FormatException, which the catch below
                // logs.
                int featuresCode = Convert.ToInt32(bin_FeaturesCode, 2);
                if (featuresCode > 0)
                {
                    licensedFeaturesFromString = new List<Features>();
                    Utilities.GetLicensedFeatures(featuresCode, ref licensedFeaturesFromString);

                }
                string licensedFeatures = string.Empty;
                if (licensedFeaturesFromString != null)
                {
                    licensedFeatures += Environment.NewLine;
                    foreach (Features feature in licensedFeaturesFromString)
                    {
                        licensedFeatures += feature.ToString() + Environment.NewLine;
                    }
                }
                // Had the code been zero, the list would stay null, and ValidateFeatures would
                // return false without touching the table or the service.
                ValidateFeatures(OutOFFeatures, licensedFeaturesFromString, currentUser, showMessage);
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "", ex);
            }
        }

        /// <summary>
        /// Rebuilds the shared table with one "Yes" row per given feature, named from
        /// FeaturesName.DictFeatures, then returns validateKey's answer. A null list returns false
        /// and leaves the table as it was. A feature missing from DictFeatures throws
        /// KeyNotFoundException, which is logged and gives false, keeping the rows added so far.
        /// </summary>
        internal static bool ValidateFeatures(string outOFFeatures, List<Features> featuresLicensing, Customer currentUser, bool showMessage)
        {


            bool returnValue = false;
            try
            {
                if (featuresLicensing != null)
                {
                    _listOfLicensedFeatures = new List<FeaturesStatus>();
                    foreach (Features feature in featuresLicensing)
                    {
                        PRINENOR.LorsaVan.LicenseWizardUtility.FeaturesStatus temp = new PRINENOR.LorsaVan.LicenseWizardUtility.FeaturesStatus();
                        temp.LorsaVanFeature = PRINENOR.LorsaVan.LicenseWizardUtility.FeaturesName.DictFeatures[feature];
                        temp.Status = "Yes";
                        // List.Contains uses the type's default equality, so a repeated row is
                        // skipped only if FeaturesStatus compares by value; under reference
                        // equality every new row is added.
                        if (!_listOfLicensedFeatures.Contains(temp))
                        {
                            _listOfLicensedFeatures.Add(temp);
                        }
                    }
                    returnValue = validateKey(outOFFeatures, featuresLicensing, currentUser, showMessage);

                }


            }
            catch (Exception ex)
            {
                SOLRELIO.Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "", ex);
                returnValue = false;
            }
            return returnValue;
        }

        /// <summary>
        /// Returns the service's answer: true only when it validated the licence.
        /// </summary>
        private static bool validateKey(string outOFFeatures, List<PRINENOR.LorsaVan.LicenseWizardUtility.Features> featuresLicensing, Customer currentUser, bool showMessage)
        {
            bool returnValue = false;
            try
            {
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'ClientSideValidator' is unsupported on: 'ios', 'macOS/OSX', 'tvOS'
                // A new validator is built from the product, keyset and key constants on every
                // call, so nothing is kept between calls.
                ZenvoRix.InstallKey.ClientSide.ClientSideValidator clientSideValidator = new ZenvoRix.InstallKey.ClientSide.ClientSideValidator(ProductName, KeysetName, PkString, ServerKey);
#pragma warning restore CA1416
                // Any exception from building the validator or calling the service is logged and
                // turns into false.
                returnValue = clientSideValidator.ValidateAgainstService(outOFFeatures, currentUser, featuresLicensing, showMessage);
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "", ex);
                returnValue = false;
            }
            return returnValue;
        }

        /// <summary>
        /// Runs IsLorsaVanLicensed: isTrial is set for a trial licence (valid or not), trialDaysLeft
        /// gets the days left of a trial.
        /// </summary>
        static internal bool CheckLicense(ref List<PRINENOR.LorsaVan.LicenseWizardUtility.FeaturesStatus> listOfLicensedFeatures, ref bool isTrial, ref int trialDaysLeft, ref Customer currentUser)
        {
            bool returnValue=false;
            try
            {
                // The shared table is cleared and then passed by ref, so IsLorsaVanLicensed writes
                // straight into the field and the caller ends up with the same list object.
                _listOfLicensedFeatures = new List<FeaturesStatus>();
                if (IsLorsaVanLicensed(ref isTrial, ref trialDaysLeft, ref _listOfLicensedFeatures, ref currentUser))
                {
                    returnValue = true;
                }

                // Assigned only when no exception escaped; otherwise the caller's list is left as
                // it was.
                listOfLicensedFeatures = _listOfLicensedFeatures;
            }
            catch (Exception ex)
            {
                returnValue = false;
                SOLRELIO.Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "", ex);
            }
            return returnValue;
        }

        /// <summary>
        /// Loads the reserved features (the rows always shown) and starts an empty feature
        /// selection.
        /// </summary>
        static internal void TryLoadRequestedFeatures()
        {
            AddReservedFeatures();
            // With the selection empty, GetFeaturesString logs licenseFeatures=0 and returns an
            // empty string until features are added.
            FeatureSelection = new List<Features>();
        }

        /// <summary>
        /// Adds the enum values of the selected features and writes the sum as uppercase hex,
        /// padded to eight digits. Example: FACTORY 0x1 + HART_MODEM 0x8 + DATABASE_WITH_SQL_SERVER
        /// 0x200 = 0x209, giving "00000209". Values are added, not ORed, so TAG_25 (0x40) plus
        /// TAG_10 (0x20) gives 0x60, the value of TAG_50. A null selection returns empty without
        /// logging, while a zero sum logs and returns empty.
        /// </summary>
        static internal string GetFeaturesString()
        {
            try
            {
                featuresString = string.Empty;
                Int64 sumOfFeatures = 0;
                if (FeatureSelection != null)
                {
                    foreach (Features item in FeatureSelection)
                    {
                        sumOfFeatures += (int)item;
                    }
                    if (sumOfFeatures > 0)
                    {
                        featuresString = sumOfFeatures.ToString("X");
                        featuresString = featuresString.PadLeft(8, '0');
                    }
                    else
                    {
                        SOLRELIO.Log.Error(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "licenseFeatures=0");

                    }
                }
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "Error in function GetFeaturesString", ex);

            }
            return featuresString;
        }

        /// <summary>
        /// Checks the locally stored licence. It returns true for a validated non-trial licence, or
        /// for a trial that is neither expired nor behind its last-used tick. On success it
        /// rebuilds currentUser, FeatureSelection, the reserved list and the shared table.
        /// listOfFeatures ends up referring to the shared table on every path except a caught
        /// exception. isTrialValid is only ever set to true here, so a non-trial licence leaves the
        /// caller's value.
        /// </summary>
        public static bool IsLorsaVanLicensed(ref bool isTrialValid, ref int trialDaysLeft, ref List<PRINENOR.LorsaVan.LicenseWizardUtility.FeaturesStatus> listOfFeatures, ref Customer currentUser)
        {
            bool returnValue = false;
            try
            {
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'ClientSideValidator' is unsupported on: 'ios', 'macOS/OSX', 'tvOS'
                ZenvoRix.InstallKey.ClientSide.ClientSideValidator clientSideValidator = new ZenvoRix.InstallKey.ClientSide.ClientSideValidator(ProductName, KeysetName, PkString, ServerKey);
#pragma warning restore CA1416

                // When the licence is not validated, the message is logged and returnValue stays
                // false; listOfFeatures then gets the table as it stands, which CheckLicense has
                // just emptied.
                if (!clientSideValidator.IsValidated)
                {

                    SOLRELIO.Log.Error(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name,
                         global::DwmNative.Messages.D());
                }
                else
                {
                    // On the trial path, customer fields are read and ApplyLicensedFeatures
                    // rebuilds the table through the service check; the expiry and clock checks
                    // may then end the method early with false.
                    if (clientSideValidator.IsTrialLicense(EnumIsTrialMethodology.LocalOnly))
                    {
                        isTrialValid = true;
                        currentUser = new Customer();
                        // Only the five listed keys are copied and other keys are ignored; a null
                        // value throws on ToString, which the outer catch turns into false.
                        foreach (KeyValuePair<string, object> property in clientSideValidator.LocalSuretyContent.PropertyBag)
                        {
                            if (property.Key.Equals("Contact Name"))
                            {
                                currentUser.CustomerName = property.Value.ToString();
                            }
                            else if (property.Key.Equals("Country"))
                            {
                                currentUser.CustomerSite = property.Value.ToString();
                            }
                            else if (property.Key.Equals("Serial Number"))
                            {
                                currentUser.CustomerSerialNo = property.Value.ToString();
                            }
                            else if (property.Key.Equals("Company"))
                            {
                                currentUser.CustomerCompany = property.Value.ToString();
                            }
                            else if (property.Key.Equals("Valid Registration Code"))
                            {
                                currentUser.ValidRegistrationCode = property.Value.ToString();
                            }
                        }
                        // ApplyLicensedFeatures returns nothing, so the service's answer leaves
                        // this method's result unchanged; it only replaces the shared table.
                        ApplyLicensedFeatures(false, currentUser);
                        // trialDaysLeft is filled by reference. An expired trial writes
                        // TRIAL_EXPIRED to the "Valid Registration Code" registry value and
                        // returns false, with the table ApplyLicensedFeatures built.
                        if (clientSideValidator.IsTrialExpired(EnumIsTrialMethodology.LocalOnly, ref trialDaysLeft))
                        {
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'Microsoft.Win32.RegistryKey.SetValue(string, object)' is unsupported on: 'ios', 'macOS', 'maccatalyst', 'tvos'
                            PRINENOR.LorsaVan.LicenseWizard.RegistryManager.RegistryDetails.WriteOne_New("Valid Registration Code", PRINENOR.LorsaVan.LicenseWizardUtility.ValidRegistrationCode.TRIAL_EXPIRED.ToString());
#pragma warning restore CA1416
                            listOfFeatures = _listOfLicensedFeatures;
                            return false;
                        }

                        // A current time earlier than the licence's last-used tick fails the
                        // trial, for example after the system clock has been set back a day.
                        if (DateTime.Now.Ticks < clientSideValidator.LocalSuretyContent.LastUsedTick)
                        {
                            listOfFeatures = _listOfLicensedFeatures;
                            return false;
                        }
                    }

                    returnValue = true;
                }

                if (returnValue)
                {

                    // The customer is rebuilt from the same five property keys, so on a trial the
                    // earlier copy is replaced.
                    currentUser = new Customer();
                    foreach (KeyValuePair<string, object> property in clientSideValidator.LocalSuretyContent.PropertyBag)
                    {
                        if (property.Key.Equals("Contact Name"))
                        {
                            currentUser.CustomerName = property.Value.ToString();
                        }
                        else if (property.Key.Equals("Country"))
                        {
                            currentUser.CustomerSite = property.Value.ToString();
                        }
                        else if (property.Key.Equals("Serial Number"))
                        {
                            currentUser.CustomerSerialNo = property.Value.ToString();
                        }
                        else if (property.Key.Equals("Company"))
                        {
                            currentUser.CustomerCompany = property.Value.ToString();
                        }
                        else if (property.Key.Equals("Valid Registration Code"))
                        {
                            currentUser.ValidRegistrationCode = property.Value.ToString();
                        }
                    }
                    // Selection, table and reserved list are reset here so the rows below come
                    // only from this licence; the reserved list has to exist before the padding
                    // loop.
                    FeatureSelection = new List<Features>();
                    _listOfLicensedFeatures = new List<FeaturesStatus>();
                    AddReservedFeatures();
                    // Only properties in the LorsaVanProductFeatures group whose name parses,
                    // ignoring case, as a Features member become rows. Enum.TryParse also accepts
                    // numeric names, so "8" parses as HART_MODEM.
                    foreach (ZenvoRix.InstallKey.Common.SuretyProperty v in clientSideValidator.LocalSuretyContent.Properties)
                    {

                        Features currentFeature;
                        if (v.GroupName == "LorsaVanProductFeatures" && Enum.TryParse<Features>(v.Name, true, out currentFeature))
                        {
                            // Any value other than exactly "Yes" produces "No" rows.
                            if (v.Value.Equals("Yes"))
                            {
                                // This name test is case-sensitive while the parse was not. A
                                // lower-case standard_default_features therefore falls to the else
                                // branch and gets one DictFeatures row instead of the eight.
                                if (v.Name.Equals(Features.STANDARD_DEFAULT_FEATURES.ToString()))
                                {
                                    _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = "Modbus Master", Status = "Yes" });
                                    _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = "Modbus Slave", Status = "Yes" });
                                    _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = "Status Monitor", Status = "Yes" });
                                    _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = "Standard Diagnostics", Status = "Yes" });
                                    _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = "Configuration", Status = "Yes" });
                                    _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = "Calibration", Status = "Yes" });
                                    _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = "Bluetooth", Status = "Yes" });
                                    _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = "PST", Status = "Yes" });

                                }
                                else if (v.Name.Equals(Features.TAG_UNLIMITED.ToString()))
                                {
                                    // Unlimited tags become a single "Tag Count" row, added at
                                    // most once. A TAG_UNLIMITED value other than "Yes" takes the
                                    // else branch below and gets its DictFeatures row with "No".
                                    if (!_listOfLicensedFeatures.Any(x => x.LorsaVanFeature.Equals("Tag Count")))
                                    {
                                        _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = "Tag Count", Status = "Unlimited" });
                                    }
                                }
                                else
                                {
                                    _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = PRINENOR.LorsaVan.LicenseWizardUtility.FeaturesName.DictFeatures[currentFeature], Status = "Yes" });
                                }
                            }
                            else
                            {
                                if (v.Name.Equals(Features.STANDARD_DEFAULT_FEATURES.ToString()))
                                {
                                    _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = "Modbus Master", Status = "No" });
                                    _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = "Modbus Slave", Status = "No" });
                                    _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = "Status Monitor", Status = "No" });
                                    _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = "Standard Diagnostics", Status = "No" });
                                    _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = "Configuration", Status = "No" });
                                    _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = "Calibration", Status = "No" });
                                    _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = "Bluetooth", Status = "No" });
                                    _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = "PST", Status = "No" });
                                }
                                else
                                {
                                    _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = PRINENOR.LorsaVan.LicenseWizardUtility.FeaturesName.DictFeatures[currentFeature], Status = "No" });
                                }
                            }

                        }
                    }
                    // A trial whose properties produced no rows gets this fixed table of fourteen
                    // rows, with "Tag Count" set to "10". isTrialValid can also be true here
                    // because the caller passed it in true.
                    if (isTrialValid && _listOfLicensedFeatures.Count == 0)
                    {
                        _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = "Modbus Master", Status = "Yes" });
                        _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = "Modbus Slave", Status = "Yes" });
                        _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = "Status Monitor", Status = "Yes" });
                        _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = "Standard Diagnostics", Status = "Yes" });
                        _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = "Configuration", Status = "Yes" });
                        _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = "Calibration", Status = "Yes" });
                        _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = "Database with SQL Server", Status = "Yes" });
                        _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = "Bluetooth", Status = "Yes" });
                        _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = "HART Modem", Status = "Yes" });
                        _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = "HART Multiplexer", Status = "Yes" });
                        _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = "PST", Status = "Yes" });
                        _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = "Factory Settings", Status = "Yes" });
                        _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = "Modbus TCP/IP", Status = "Yes" });
                        _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = "Tag Count", Status = "10" });
                    }
                    // Adds a "No" row for each reserved feature whose display name has no row yet.
                    // STANDARD_DEFAULT_FEATURES and TAG_UNLIMITED are skipped, since they show as
                    // the expanded rows and the "Tag Count" row. Example: a licence listing only
                    // HART_MODEM as "Yes" ends with that row plus "No" rows for the other seven
                    // reserved features.
                    foreach (Features listedFeatures in listOfFeaturesReserved)
                    {
                        bool isPresent = false;
                        foreach (FeaturesStatus item in _listOfLicensedFeatures)
                        {
                            // Matching is by display name, so a row added under the same name by
                            // another feature also counts as present.
                            if (FeaturesName.DictFeatures[listedFeatures].Equals(item.LorsaVanFeature))
                            {
                                isPresent = true;
                            }
                        }
                        if (!isPresent)
                        {
                            Features currentFeature = (Features)Enum.Parse(typeof(Features), listedFeatures.ToString(), true);
                            if (!currentFeature.ToString().Equals(Features.STANDARD_DEFAULT_FEATURES.ToString()))
                            {
                                if (!currentFeature.ToString().Equals(Features.TAG_UNLIMITED.ToString()))
                                {
                                    _listOfLicensedFeatures.Add(new FeaturesStatus() { LorsaVanFeature = PRINENOR.LorsaVan.LicenseWizardUtility.FeaturesName.DictFeatures[currentFeature], Status = "No" });
                                }
                            }
                        }
                    }
                }
                // The caller receives the shared list object itself, not a copy.
                listOfFeatures = _listOfLicensedFeatures;
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "", ex);
                returnValue = false;
            }
            return returnValue;
        }

        /// <summary>
        /// Returns "25", "50", "125" or "Unlimited" when a row named after the TAG_25, TAG_50,
        /// TAG_125 or TAG_UNLIMITED member has status "Yes", and "10" otherwise. The checks run in
        /// that order and the first match wins. Matching uses FeaturesStatus's default equality
        /// against whatever table was last built.
        /// </summary>
        public static string GetTagCount()
        {
            string tagCount = "10";
            if (_listOfLicensedFeatures.Contains(new PRINENOR.LorsaVan.LicenseWizardUtility.FeaturesStatus() { LorsaVanFeature = "TAG_25", Status = "Yes" }))
            {
                tagCount = "25";
            }
            else if (_listOfLicensedFeatures.Contains(new PRINENOR.LorsaVan.LicenseWizardUtility.FeaturesStatus() { LorsaVanFeature = "TAG_50", Status = "Yes" }))
            {
                tagCount = "50";
            }
            else if (_listOfLicensedFeatures.Contains(new PRINENOR.LorsaVan.LicenseWizardUtility.FeaturesStatus() { LorsaVanFeature = "TAG_125", Status = "Yes" }))
            {
                tagCount = "125";
            }
            else if (_listOfLicensedFeatures.Contains(new PRINENOR.LorsaVan.LicenseWizardUtility.FeaturesStatus() { LorsaVanFeature = "TAG_UNLIMITED", Status = "Yes" }))
            {
                tagCount = "Unlimited";
            }
            return tagCount;
        }
    }

}
