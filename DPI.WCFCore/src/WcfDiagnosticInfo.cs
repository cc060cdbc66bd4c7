using System.Runtime.Serialization;
using SOLRELIO.Common;

namespace SOLRELIO.WCFCore
{
    /// <summary>
    /// DiagnosticInfo as sent across the service boundary: status code, texts, ids, the nested
    /// record and Data when it is text.
    /// </summary>
    [DataContract]
    public class WcfDiagnosticInfo
    {
        #region Private Members
        /// <summary>
        /// Only the properties marked DataMember cross the service boundary. Because their names
        /// form the wire names, renaming a property breaks existing clients.
        /// </summary>
        private WcfStatusCode _StatusCode;
        private string _AdditionalInfo;
        private string _PropertyString;
        private WcfDiagnosticInfo _InnerDiagnosticInfo;
        private int _NamespaceUri;
        private int _SymbolicId;
        private int _LocalizedText;
        private string _Data;
        #endregion

        #region Constructor
        /// <summary>
        /// Starts as Good, as DiagnosticInfo does.
        /// </summary>
        public WcfDiagnosticInfo()
        {
            _StatusCode = WcfStatusCode.Good;
        }
        #endregion

        #region Properties
        [DataMember]
        public WcfStatusCode StatusCode
        {
            get { return _StatusCode; }
            set { _StatusCode = value; }
        }

        [DataMember]
        public string AdditionalInfo
        {
            get { return _AdditionalInfo; }
            set { _AdditionalInfo = value; }
        }

        [DataMember]
        public string PropertyString
        {
            get { return _PropertyString; }
            set { _PropertyString = value; }
        }

        [DataMember]
        public WcfDiagnosticInfo InnerDiagnosticInfo
        {
            get { return _InnerDiagnosticInfo; }
            set { _InnerDiagnosticInfo = value; }
        }

        [DataMember]
        public int NamespaceUri
        {
            get { return _NamespaceUri; }
            set { _NamespaceUri = value; }
        }

        [DataMember]
        public int SymbolicId
        {
            get { return _SymbolicId; }
            set { _SymbolicId = value; }
        }

        [DataMember]
        public int LocalizedText
        {
            get { return _LocalizedText; }
            set { _LocalizedText = value; }
        }

        /// <summary>
        /// DiagnosticInfo.Data when it is text, for example the ID of a task ExecuteTask started.
        /// Other objects, such as exceptions, stay on the side that set them.
        /// </summary>
        [DataMember]
        public string Data
        {
            get { return _Data; }
            set { _Data = value; }
        }
        #endregion

        /// <summary>
        /// Builds a new DiagnosticInfo with the same status, texts, ids and nested record. A null
        /// status code stays null.
        /// </summary>
        public DiagnosticInfo CloneDiagnosticInfo()
        {
            // ReferenceEquals compares StatusCode with null without going through any == operator
            // the status types may define. The nested record is cloned recursively, so the
            // InnerDiagnosticInfo chain must end in null.
            return new DiagnosticInfo
            {
                StatusCode = ReferenceEquals(StatusCode, null) ? null : StatusCode.CloneToStatusCode(),
                AdditionalInfo = AdditionalInfo,
                PropertyString = PropertyString,
                InnerDiagnosticInfo = InnerDiagnosticInfo == null ? null : InnerDiagnosticInfo.CloneDiagnosticInfo(),
                NamespaceUri = NamespaceUri,
                SymbolicId = SymbolicId,
                LocalizedText = LocalizedText,
                Data = Data
            };
        }

        /// <summary>
        /// Null in gives null out; otherwise the member-for-member reverse of CloneDiagnosticInfo.
        /// </summary>
        public static WcfDiagnosticInfo CloneToWcfDiagnosticInfo(DiagnosticInfo diagnosticInfo)
        {
            if (diagnosticInfo == null)
            {
                return null;
            }

            // Data that is not a string arrives here as null. Converting the result back with
            // CloneDiagnosticInfo therefore does not restore the original object.
            return new WcfDiagnosticInfo
            {
                StatusCode = ReferenceEquals(diagnosticInfo.StatusCode, null) ? null : WcfStatusCode.CloneToWcfStatusCode(diagnosticInfo.StatusCode),
                AdditionalInfo = diagnosticInfo.AdditionalInfo,
                PropertyString = diagnosticInfo.PropertyString,
                InnerDiagnosticInfo = CloneToWcfDiagnosticInfo(diagnosticInfo.InnerDiagnosticInfo),
                NamespaceUri = diagnosticInfo.NamespaceUri,
                SymbolicId = diagnosticInfo.SymbolicId,
                LocalizedText = diagnosticInfo.LocalizedText,
                Data = diagnosticInfo.Data as string
            };
        }
    }
}
