/*
 * Holds per-request settings passed to device reads: retry count, priority, session ID, source,
 * operation mode, an extra delay value and encryption information. It is a settable bag with
 * defaults and no validation. The interval subscription fills in Priority and SessionID before
 * each ReadAsync.
 */
using System;

namespace SOLRELIO.Common
{
    public class OperationContext
    {
        #region Fields
        
        /// <summary>
        /// Defaults to 3 in every new context. The setter accepts any value, including zero or
        /// negatives.
        /// </summary>
        int _NumberOfRetry = 3;

        /// <summary>
        /// Defaults to 4. The interval subscription overwrites it with the subscription's Priority.
        /// </summary>
        int _Priority = 4;

        /// <summary>
        /// Guid.Empty until a caller assigns a session.
        /// </summary>
        Guid _SessionID = Guid.Empty;

        /// <summary>
        /// This field and the three after it start at their type defaults; nothing in this class
        /// sets them.
        /// </summary>
        Source _Source;

        OperationMode _OperationMode;

        int _SpecialRequiredDelay;

        BTFWDEncryption _BTFWDEncryptionInformation;
        #endregion

        #region Properties

        public int NumberOfRetry
        {
            get
            {
                return _NumberOfRetry;
            }
            set
            {
                _NumberOfRetry = value;
            }
        }

        public int Priority
        {
            get
            {
                return _Priority;
            }
            set
            {
                _Priority = value;
            }
        }

        public Guid SessionID
        {
            get
            {
                return _SessionID;
            }
            set
            {
                _SessionID = value;
            }
        }

        public Source Source
        {
            get
            {
                return _Source;
            }
            set
            {
                _Source = value;
            }
        }

        public OperationMode OperationMode
        {
            get
            {
                return _OperationMode;
            }
            set
            {
                _OperationMode = value;
            }
        }

        public int SpecialRequiredDelay
        {
            get
            {
                return _SpecialRequiredDelay;
            }
            set
            {
                _SpecialRequiredDelay = value;
            }
        }

        public BTFWDEncryption BTFWDEncryptionInformation
        {
            get
            {
                return _BTFWDEncryptionInformation;
            }
            set
            {
                _BTFWDEncryptionInformation = value;
            }
        }

        #endregion

    }
}
