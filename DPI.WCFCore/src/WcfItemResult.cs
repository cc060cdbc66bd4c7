/*
 * Extends WcfItem with a result value, a status code and diagnostic text, and copies these in both
 * directions between this WCF type and SOLRELIO.Data.ItemResult. Only Result raises
 * PropertyChanged when set; StatusCode and DiagnosticInfo change silently. Result carries no
 * DataMember attribute, so data contract serialization of this class leaves it out while
 * DiagnosticInfo and StatusCode travel.
 */
namespace SOLRELIO.WCFCore
{
    using System.Runtime.Serialization;
    using System.ComponentModel;

    using SOLRELIO.Common;
    using SOLRELIO.Data;

    [DataContract]
    public class WcfItemResult : WcfItem, INotifyPropertyChanged
    {
        private object _result;

        public object Result 
        { 
            get 
            { 
                return this._result; 
            } 
            set 
            { 
                this._result = value;
                // The name passed must match the property name exactly, or bound listeners will
                // not refresh.
                this.OnPropertyChanged("Result");
            } 
        }

        private StatusCode _StatusCode;
        private string _DiagnosticInfo;
        public event PropertyChangedEventHandler PropertyChanged;
       
        protected virtual void OnPropertyChanged(string propertyName) 
        {
            // With no subscribers the event is null, so the check avoids a NullReferenceException.
            if(PropertyChanged != null) 
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));          
        }

        public WcfItemResult()
        {
        }

        public WcfItemResult(WcfItemIdentifier item)
            : base(item)
        {
        }

        public WcfItemResult(WcfItemIdentifier item, uint statusCode) 
            : base(item)
        {
            // The raw value is cast to StatusCode without checking that it names a defined member.
            this.StatusCode = (StatusCode)statusCode;
        }

        public WcfItemResult(WcfItem item)
            : base(item)
        {            
        }

        public WcfItemResult(WcfItem item, uint statusCode)
            : base(item)
        {
            this.StatusCode = (StatusCode)statusCode;
        }

        /// <summary>
        /// Copies the WcfItem part through the base constructor, then the status and diagnostic
        /// text; Result is not copied. A null item skips the field copy and leaves both at their
        /// defaults.
        /// </summary>
        public WcfItemResult(WcfItemResult item)
            : base((WcfItem)item)
        {
            if (item != null)
            {
                this._StatusCode = item._StatusCode;
                this.DiagnosticInfo = item.DiagnosticInfo;
            }
        }

        [DataMember]
        public string DiagnosticInfo
        {
            get { return _DiagnosticInfo; }
            set { _DiagnosticInfo = value; }
        }

        [DataMember]
        public StatusCode StatusCode
        {
            get { return _StatusCode; }
            set { this._StatusCode = value; }
        }

        /// <summary>
        /// ServerHandle is copied here, so the returned ItemResult keeps the same handle.
        /// </summary>
        public SOLRELIO.Data.ItemResult CloneToItemResult()
        {
            // Copies every base field plus the result fields into a new ItemResult; Result is
            // assigned by reference, so both objects share the same value object.
            SOLRELIO.Data.ItemResult ir = new ItemResult();
            ir.Active = base.Active;
            ir.ActiveSpecified = base.ActiveSpecified;
            ir.ClientHandle = base.ClientHandle;
            ir.ServerHandle = base.ServerHandle;
            ir.Deadband = base.Deadband;
            ir.DeadbandSpecified = base.DeadbandSpecified;
            ir.ItemPath = base.ItemPath;
            ir.MaxAge = base.MaxAge;
            ir.MaxAgeSpecified = base.MaxAgeSpecified;
            ir.Name = base.Name;
            ir.ReqType = base.ReqType;
            ir.SamplingRate = base.SamplingRate;
            ir.IsModbusItem = base.IsModbusItem;
            ir.DiagnosticInfo = this.DiagnosticInfo;
            ir.Result = this.Result;
            ir.StatusCode = this.StatusCode;
            return ir;
        }

        public static WcfItemResult CloneToWcfItemResult(SOLRELIO.Data.ItemResult itemResult)
        {
            // A null input yields null rather than an empty result.
            WcfItemResult result = null;

            if (itemResult != null)
            {
                result = new WcfItemResult();
                result.ClientHandle = itemResult.ClientHandle;
                result.ItemPath = itemResult.ItemPath;
                result.Name = itemResult.Name;
                result.ServerHandle = itemResult.ServerHandle;
                result.Active = itemResult.Active;
                result.ActiveSpecified = itemResult.ActiveSpecified;
                result.Deadband = itemResult.Deadband;
                result.DeadbandSpecified = itemResult.DeadbandSpecified;
                result.MaxAge = itemResult.MaxAge;
                result.MaxAgeSpecified = itemResult.MaxAgeSpecified;
                result.ReqType = itemResult.ReqType;
                result.SamplingRate = itemResult.SamplingRate;
                result.IsModbusItem = itemResult.IsModbusItem;
                result.DiagnosticInfo = itemResult.DiagnosticInfo;
                result.StatusCode = itemResult.StatusCode;
                // Setting Result through the property raises PropertyChanged, though a freshly
                // built instance has no subscribers yet.
                result.Result = itemResult.Result;
            }

            return result;
        }
    }
}
