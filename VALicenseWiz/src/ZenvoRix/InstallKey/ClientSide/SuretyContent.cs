/*
 * Holds a read-only snapshot of a surety, built internally from a Surety and a KeysetFactor. The
 * constructor copies the customer name, validation date and trial flag, converts the install GUID
 * to an install key, and builds the property list and property bag as new collections. It keeps
 * the trial ticks only for trial sureties. TrialExpires turns the trial state into a tick count.
 * It gives a far-future value for non-trial sureties and rejects trials that carry no expiry.
 */
using ZenvoRix.InstallKey.Common;
using System;
using System.Collections.Generic;

namespace ZenvoRix.InstallKey.ClientSide
{
    public class SuretyContent
    {
        private long _trialExpires;
        private long _lastUsed;

        private string _customerName;
        private int _usageCount;

        private int _violationLimit;
        private string _sureKeyValue;

        private IList<SuretyProperty> _properties;
        private IDictionary<string, object> _propertyBag;

        private Version _clientVersion;
        private Version _serverVersion;

        private DateTime _validatedDateUtc;
        private bool _isTrial;

        internal SuretyContent(Surety surety, KeysetFactor keyFactor)
        {
            this.CustomerName = surety.CustomerName;
            // The stored key is the KeysetFactor's conversion of the install GUID, not the GUID
            // itself.
            this.SureKeyValue = keyFactor.ConvertToInstallKey(surety.InstallGuid);

            this.Properties = new List<SuretyProperty>();
            // New collections are built, so later changes to the surety's collections do not alter
            // this snapshot. Each property becomes a new SuretyProperty built from the original.
            // Bag values are copied by reference, so a mutable value object is still shared with
            // the surety.
            foreach (SuretyProperty suretyProperty in surety.Properties) 
                this.Properties.Add(new SuretyProperty(suretyProperty));

            this.PropertyBag = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> pair in surety.PropertyBag) 
                this.PropertyBag.Add(pair.Key, pair.Value);

            this.ValidatedDateUtc = surety.ValidatedDateUtc;
            this.IsTrial = surety.IsTrial;

            // For non-trial sureties both tick fields stay 0, so LastUsedTick reads 0.
            if (surety.IsTrial)
            {
                this._trialExpires = surety.TrialExpiresTick;
                this._lastUsed = surety.LastUsedTick;
            }
        }

        public string CustomerName
        {
            get { return _customerName; }
            private set { _customerName = value; }
        }

        public int UsageCount
        {
            get { return _usageCount; }
            private set { _usageCount = value; }
        }

        public int ViolationLimit
        {
            get { return _violationLimit; }
            private set { _violationLimit = value; }
        }

        public string SureKeyValue
        {
            get { return _sureKeyValue; }
            private set { _sureKeyValue = value; }
        }

        public IList<SuretyProperty> Properties
        {
            get { return _properties; }
            private set { _properties = value; }
        }

        public IDictionary<string, object> PropertyBag
        {
            get { return _propertyBag; }
            private set { _propertyBag = value; }
        }

        public Version ClientVersion
        {
            get { return _clientVersion; }
            private set { _clientVersion = value; }
        }

        public Version ServerVersion
        {
            get { return _serverVersion; }
            private set { _serverVersion = value; }
        }

        public DateTime ValidatedDateUtc
        {
            get { return _validatedDateUtc; }
            private set { _validatedDateUtc = value; }
        }

        public bool IsTrial
        {
            get { return _isTrial; }
            private set { _isTrial = value; }
        }

        public long LastUsedTick
        {
            get { return this._lastUsed; }
        }

        public long TrialExpires
        {
            get
            {
                // A non-trial surety reports the ticks of the last whole day DateTime can
                // represent, so comparing this against a current tick count does not show expiry.
                if (!this.IsTrial)
                    return DateTime.MaxValue.Date.Ticks;

                // A stored value of 1 or less counts as a missing expiry date and throws
                // InvalidOperationException.
                if (this._trialExpires <= 1)
                    throw new InvalidOperationException("This is a trial but the Trial Expires Date is not provided");

                return this._trialExpires;
            }
        }
    }
}
