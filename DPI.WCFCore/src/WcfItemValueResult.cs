using System.Runtime.Serialization;
using SOLRELIO.Data;

namespace SOLRELIO.WCFCore
{
    /// <summary>
    /// ItemValueResult as sent across the service boundary: an item value plus its status code
    /// and diagnostics.
    /// </summary>
    [DataContract]
    public class WcfItemValueResult : WcfItemValue
    {
        #region Private fields area
        /// <summary>
        /// The serializer skips this initializer, so a received instance without a StatusCode
        /// member holds null; the null checks below cover that.
        /// </summary>
        private WcfStatusCode _StatusCode = WcfStatusCode.Good;
        private WcfDiagnosticInfo _DiagnosticInfo;
        #endregion

        #region Public properties area
        [DataMember]
        public WcfStatusCode StatusCode
        {
            get { return _StatusCode; }
            set { _StatusCode = value; }
        }

        [DataMember]
        public WcfDiagnosticInfo DiagnosticInfo
        {
            get { return _DiagnosticInfo; }
            set { _DiagnosticInfo = value; }
        }
        #endregion

        /// <summary>
        /// Copies value, status and diagnostics into a new ItemValueResult. A null status becomes
        /// Good, the value a new ItemValueResult starts with.
        /// </summary>
        public ItemValueResult CloneToItemValueResult()
        {
            var itemValueResult = new ItemValueResult();
            CopyTo(itemValueResult);
            // ReferenceEquals bypasses any equality operator WcfStatusCode may define. A null
            // status leaves the ItemValueResult's own initial status in place.
            if (!ReferenceEquals(StatusCode, null))
            {
                itemValueResult.StatusCode = StatusCode.CloneToStatusCode();
            }
            itemValueResult.DiagnosticInfo = DiagnosticInfo == null ? null : DiagnosticInfo.CloneDiagnosticInfo();
            return itemValueResult;
        }

        /// <summary>
        /// Null in gives null out; otherwise the reverse of CloneToItemValueResult.
        /// </summary>
        public static WcfItemValueResult CloneToWcfItemValueResult(ItemValueResult itemValueResult)
        {
            if (itemValueResult == null)
            {
                return null;
            }

            var wcfItemValueResult = new WcfItemValueResult();
            wcfItemValueResult.CopyFrom(itemValueResult);
            // Here the new instance was built by its constructor, so a null source status leaves
            // the Good initializer in place.
            if (!ReferenceEquals(itemValueResult.StatusCode, null))
            {
                wcfItemValueResult.StatusCode = WcfStatusCode.CloneToWcfStatusCode(itemValueResult.StatusCode);
            }
            // The diagnostic info is passed on even when null; the result depends on how
            // CloneToWcfDiagnosticInfo treats null.
            wcfItemValueResult.DiagnosticInfo = WcfDiagnosticInfo.CloneToWcfDiagnosticInfo(itemValueResult.DiagnosticInfo);
            return wcfItemValueResult;
        }

        /// <summary>
        /// Null in gives null out. Element i comes from source element i; null elements stay null.
        /// </summary>
        public static WcfItemValueResult[] CloneToWcfItemValueResult(ItemValueResult[] itemValueResults)
        {
            if (itemValueResults == null)
            {
                return null;
            }

            // This array overload shares its name with the single-item method; the argument type
            // selects which one runs.
            var wcfItemValueResults = new WcfItemValueResult[itemValueResults.Length];
            for (int i = 0; i < itemValueResults.Length; i++)
            {
                wcfItemValueResults[i] = CloneToWcfItemValueResult(itemValueResults[i]);
            }

            return wcfItemValueResults;
        }
    }
}
