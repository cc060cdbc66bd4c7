/*
 * Data contract form of OperationContext carrying retry count, priority, delay, session ID, source
 * and encryption information, with conversions in both directions. Both converters assign the same
 * six properties one to one, without validation or range checks.
 */
using System;
using System.Runtime.Serialization;
using SOLRELIO.Common;

namespace SOLRELIO.WCFCore
{
    [DataContract]
    public class WcfOperationContext
    {
        /// <summary>
        /// Defaults for a newly constructed context are three retries, priority 4 and an empty
        /// session GUID; SpecialRequiredDelay starts at 0.
        /// </summary>
        private int _NumberOfRetry = 3;
        private int _priority = 4;
        private Guid _SessionID = Guid.Empty;

        private Source _Source;

        private int _SpecialRequiredDelay;

        private BTFWDEncryption _BTFWDEncryptionInformation;
        [DataMember]
        public int NumberOfRetry
        {
            get { return _NumberOfRetry; }
            set { _NumberOfRetry = value; }
        }
        [DataMember]
        public int Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }

        [DataMember]
        public int SpecialRequiredDelay
        {
            get { return _SpecialRequiredDelay; }
            set { _SpecialRequiredDelay = value; }
        }
        [DataMember]
        public Guid SessionID
        {
            get { return _SessionID; }
            set { _SessionID = value; }
        }
        
        [DataMember]
        public Source Source
        {
            get { return _Source; }
            set { _Source = value; }
        }
        
        [DataMember]
        public BTFWDEncryption BTFWDEncryptionInformation
        {
            get { return _BTFWDEncryptionInformation; }
            set { _BTFWDEncryptionInformation = value; }
        }
        /// <summary>
        /// Source and BTFWDEncryptionInformation are passed across as they are, with no conversion
        /// step for either.
        /// </summary>
        public OperationContext CloneToOperationContext()
        {
            return new OperationContext
            {
                NumberOfRetry = NumberOfRetry,
                Priority = Priority,
                SessionID = SessionID,
                SpecialRequiredDelay = SpecialRequiredDelay,
                Source = Source,
                BTFWDEncryptionInformation = BTFWDEncryptionInformation
            };
        }

        /// <summary>
        /// Returns null for a null context. Otherwise it copies the same six properties as
        /// CloneToOperationContext, so a round trip keeps every value.
        /// </summary>
        public static WcfOperationContext CloneToWcfOperationContext(OperationContext operationContext)
        {
            if (operationContext == null)
            {
                return null;
            }

            return new WcfOperationContext
            {
                NumberOfRetry = operationContext.NumberOfRetry,
                Priority = operationContext.Priority,
                SpecialRequiredDelay = operationContext.SpecialRequiredDelay,
                SessionID = operationContext.SessionID,
                Source = operationContext.Source,
                BTFWDEncryptionInformation = operationContext.BTFWDEncryptionInformation
            };
        }
    }
}
