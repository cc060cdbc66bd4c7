using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.Threading;
using DwmNative;
using PRINENOR.LorsaVan.LicenseWizard.FeaturesManager;
using PRINENOR.LorsaVan.LicenseWizardUtility;
using ZenvoRix.InstallKey.Common;

namespace ZenvoRix.InstallKey.ClientSide
{
    /// <summary>
    /// Client side of the licence check. On construction it restores the stored surety and
    /// accepts it only when it is a validated surety of this keyset, signed by the validation
    /// service (checked with the public key) and bound to this machine (identifier quorum). With
    /// nothing valid stored, IsValidated is false, no trial is reported and a trial counts as
    /// expired. ValidateAgainstService asks the validation service (address: appSettings
    /// "ValidatorServiceUrl" of the exe.config) and stores its answer only when the answer is Ok
    /// and verifies.
    /// </summary>
    public class ClientSideValidator
    {
        /// <summary>
        /// Name of the appSettings entry that holds the validation service address.
        /// </summary>
        public const string ServiceUrlSetting = "ValidatorServiceUrl";

        private const string ValidateSuretyRequest = "ValidateSurety";
        private const string FeaturesGroupName = "LorsaVanProductFeatures";
        /// <summary>
        /// The identifier quorum handed to ThresholdMatcher, which AcceptSurety uses to bind a
        /// surety to this machine.
        /// </summary>
        private const int RequiredIdentifierMatches = 1;

        private readonly string _productName;
        private readonly string _keysetName;
        private readonly string _serverKey;
        private readonly KeysetFactor _keysetFactor;
        private readonly ISuretyStorage _suretyStorage;
        private readonly IIdentifierFinder _identifierFinder;
        private readonly IIdentifierComparer _identifierComparer;

        private SuretyContent _localSuretyContent;
        private bool _isValidated;

        public ClientSideValidator(string productName, string keysetName, string pkString, string serverKey)
        {
            this._productName = productName;
            this._keysetName = keysetName;
            this._serverKey = serverKey;
            this._keysetFactor = new KeysetFactor(keysetName, pkString);
            this._suretyStorage = new FileSuretyStorage();
            // Initialize has to run before RestoreLocalSurety below, which reads through this
            // storage.
            this._suretyStorage.Initialize(keysetName);
            this._identifierFinder = new CompositeIdentifierFinder(new List<IIdentifierFinder>()
            {
                new DiskSerialFinder(),
                new ProcessorIdFinder(),
                new MacAddressFinder()
            });
            this._identifierComparer = new ThresholdMatcher(RequiredIdentifierMatches);

            // Runs last because AcceptSurety needs the keyset factor, the identifier finder and
            // the comparer set above.
            RestoreLocalSurety();
        }

        /// <summary>
        /// True only when a valid surety of this keyset is stored for this machine.
        /// </summary>
        public bool IsValidated
        {
            get { return _isValidated; }
        }

        /// <summary>
        /// The stored surety; null when IsValidated is false.
        /// </summary>
        public SuretyContent LocalSuretyContent
        {
            get { return _localSuretyContent; }
        }

        /// <summary>
        /// True when the validated surety is a trial. The trial flag only lives in the stored
        /// surety, so every methodology reads it from there.
        /// </summary>
        public bool IsTrialLicense(EnumIsTrialMethodology methodology)
        {
            // _isValidated is checked first because _localSuretyContent is null whenever it is
            // false.
            return _isValidated && _localSuretyContent.IsTrial;
        }

        /// <summary>
        /// True when the trial has expired or nothing valid is stored. daysLeft gets the whole days
        /// until expiry (0 when expired). The clock is the local one for LocalOnly, the service's
        /// for ServerOnly, and the service's with the local one as fall-back for ServerThenLocal.
        /// </summary>
        public bool IsTrialExpired(EnumIsTrialMethodology methodology, ref int daysLeft)
        {
            daysLeft = 0;
            // With no valid surety the result is "expired", so a caller that only checks expiry
            // still blocks.
            if (!_isValidated)
                return true;
            // A non-trial surety never expires, and daysLeft stays 0.
            if (!_localSuretyContent.IsTrial)
                return false;

            long now;
            try
            {
                now = GetTickSource(methodology).GetTicks();
            }
            catch (Exception ex)
            {
                // Only ServerThenLocal falls back to the local clock. LocalOnly and ServerOnly
                // report expired when their clock fails.
                if (methodology != EnumIsTrialMethodology.ServerThenLocal)
                {
                    LogException("Trial time not available", ex);
                    return true;
                }
                now = new SystemClock().GetTicks();
            }

            long expires = _localSuretyContent.TrialExpires;
            // At exactly the expiry tick the trial already counts as expired.
            if (now >= expires)
                return true;
            // Rounded down to whole days: 1.5 days left (1,296,000,000,000 ticks) gives 1, and 23
            // hours gives 0 while the trial is still not expired.
            daysLeft = (int)((expires - now) / TimeSpan.TicksPerDay);
            return false;
        }

        /// <summary>
        /// Sends the licence request (machine identifiers, features, customer) to the validation
        /// service. Returns true only when the service answers Ok with a surety that verifies;
        /// that surety is then stored. Any other answer, or no answer, returns false and stores
        /// nothing.
        /// </summary>
        public bool ValidateAgainstService(string outOfFeatures, Customer customer, List<Features> features, bool showMessage)
        {
            EnumValidateAgainstServerResult result = EnumValidateAgainstServerResult.None;
            try
            {
                // A missing address throws, and the catch below reports it as Failed.
                string serviceUrl = ConfigurationManager.AppSettings[ServiceUrlSetting];
                if (string.IsNullOrEmpty(serviceUrl))
                    throw new InstallKeyException("No validation service address (appSettings " + ServiceUrlSetting + ")");

                Surety request = CreateRequestSurety(outOfFeatures, customer, features);
                // Nothing is sent when no identifier was found, because such a surety could not be
                // bound to this machine.
                if (request.InstallIdentifiers.Count == 0)
                {
                    result = EnumValidateAgainstServerResult.NotEnoughIdentifiers;
                }
                else
                {
                    ValidatorRequest validatorRequest = new ValidatorRequest();
                    validatorRequest.RequestName = ValidateSuretyRequest;
                    validatorRequest.RequestContent = Surety.SerializeSurety(request, _keysetName);

                    ValidatorResponse response = new ValidationServiceProxy<ServerTimeTransferObject>(serviceUrl).ValidateRequest(validatorRequest);
                    // A ResponseResult that parses to no member, including null, counts as Failed.
                    if (!Enum.TryParse<EnumValidateAgainstServerResult>(response.ResponseResult, out result))
                        result = EnumValidateAgainstServerResult.Failed;

                    if (result == EnumValidateAgainstServerResult.Ok)
                    {
                        // An Ok answer is stored only if it verifies, and a refused one becomes
                        // InvalidKey. Text that cannot be read throws and ends as Failed.
                        // AcceptSurety also replaces the in-memory surety.
                        if (AcceptSurety(response.ResponseContent))
                        {
                            // Written only after AcceptSurety passed, so this call never writes an
                            // unverified surety.
                            _suretyStorage.PersistSurety(response.ResponseContent);
                        }
                        else
                        {
                            result = EnumValidateAgainstServerResult.InvalidKey;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception ends as Failed, including one thrown by PersistSurety after
                // AcceptSurety already took the surety in memory.
                LogException("Validation against the service failed", ex);
                result = EnumValidateAgainstServerResult.Failed;
            }

            if (result != EnumValidateAgainstServerResult.Ok)
            {
                SOLRELIO.Log.Error(Thread.CurrentThread.ManagedThreadId, GetMethodName(MethodBase.GetCurrentMethod()), "Licence not validated by the service: " + result);
                if (showMessage)
                    ShowResult(result);
            }
            return result == EnumValidateAgainstServerResult.Ok;
        }

        private void RestoreLocalSurety()
        {
            // Cleared first, so a missing or refused surety leaves the validator unvalidated.
            _isValidated = false;
            _localSuretyContent = null;
            try
            {
                string stored = _suretyStorage.RestoreSurety();
                if (string.IsNullOrEmpty(stored))
                    return;
                AcceptSurety(stored);
            }
            catch (Exception ex)
            {
                LogException("Stored surety refused", ex);
                // Keeps the unvalidated state no matter which step threw.
                _isValidated = false;
                _localSuretyContent = null;
            }
        }

        /// <summary>
        /// Checks a surety text (keyset, status, signature, machine) and takes it as the local
        /// surety when all pass.
        /// </summary>
        private bool AcceptSurety(string suretyText)
        {
            // Throws InstallKeyException for unreadable text or a surety of another keyset; both
            // callers catch it.
            Surety surety = Surety.DeserializeSurety(suretyText, _keysetName);
            // The checks run in order and stop at the first failure, so machine identifiers are
            // read only for a surety with Ok status and a valid signature.
            if (surety.ValidationStatus != EnumValidationStatus.Ok)
                return false;
            if (!_keysetFactor.IsSignatureValid(surety))
                return false;
            if (!_identifierComparer.IdentifiersMatch(surety.InstallIdentifiers, _identifierFinder.GetIdentifiers()))
                return false;

            // The fields are set only after every check has passed, so a refused surety leaves the
            // previous state unchanged.
            _localSuretyContent = new SuretyContent(surety, _keysetFactor);
            _isValidated = true;
            return true;
        }

        private Surety CreateRequestSurety(string outOfFeatures, Customer customer, List<Features> features)
        {
            Surety surety = new Surety();
            // Every request gets a new install guid.
            surety.InstallGuid = Guid.NewGuid();
            surety.Keyset = _keysetName;
            // A missing key, or one made only of '0' and spaces such as " 0000 ", requests a
            // trial. "00A0" does not.
            surety.IsTrial = string.IsNullOrEmpty(outOfFeatures) || outOfFeatures.Trim('0', ' ').Length == 0;
            surety.ValidationStatus = EnumValidationStatus.None;

            foreach (InstallIdentifier identifier in _identifierFinder.GetIdentifiers())
                surety.InstallIdentifiers.Add(identifier);

            if (features != null)
            {
                foreach (Features feature in features)
                    surety.Properties.Add(new SuretyProperty(feature.ToString(), "Yes", FeaturesGroupName));
            }

            surety.PropertyBag.Add("Product", _productName);
            // Always present, and empty when no key was given.
            surety.PropertyBag.Add("License Key", outOfFeatures ?? string.Empty);
            if (customer != null)
            {
                surety.CustomerName = customer.CustomerName;
                // AddToBag skips null values, so the bag holds only the customer fields that are
                // set.
                AddToBag(surety, "Contact Name", customer.CustomerName);
                AddToBag(surety, "Country", customer.CustomerSite);
                AddToBag(surety, "Serial Number", customer.CustomerSerialNo);
                AddToBag(surety, "Company", customer.CustomerCompany);
                AddToBag(surety, "Valid Registration Code", customer.ValidRegistrationCode);
            }
            return surety;
        }

        private static void AddToBag(Surety surety, string key, string value)
        {
            // Null values are skipped. The indexer overwrites an existing key, where
            // PropertyBag.Add would throw on a duplicate.
            if (value != null)
                surety.PropertyBag[key] = value;
        }

        private ITickSource GetTickSource(EnumIsTrialMethodology methodology)
        {
            // LocalOnly never contacts the service. Every other methodology needs the service
            // address.
            if (methodology == EnumIsTrialMethodology.LocalOnly)
                return new SystemClock();
            string serviceUrl = ConfigurationManager.AppSettings[ServiceUrlSetting];
            if (string.IsNullOrEmpty(serviceUrl))
                throw new InstallKeyException("No validation service address (appSettings " + ServiceUrlSetting + ")");
            return new ServerTimeProvider(new ValidationServiceProxy<ServerTimeTransferObject>(serviceUrl), _keysetName, _serverKey);
        }

        private static void ShowResult(EnumValidateAgainstServerResult result)
        {
            System.Windows.Forms.MessageBox.Show(string.Format(GlobalText.LIC_WIZ_MSG_LICENSE_NOT_VALIDATED, result), "LorsaVan Registration Wizard",
                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
        }

        private static void LogException(string message, Exception ex)
        {
            SOLRELIO.Log.ErrorException(Thread.CurrentThread.ManagedThreadId, GetMethodName(MethodBase.GetCurrentMethod()), message, ex);
        }

        private static string GetMethodName(MethodBase method)
        {
            return Assembly.GetExecutingAssembly().GetName().Name + "." + method.DeclaringType.Name + "." + method.Name;
        }
    }
}
