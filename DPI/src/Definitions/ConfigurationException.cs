using System;

using NLog;

using SOLRELIO.Util;
using SOLRELIO.Common;

namespace SOLRELIO.Definitions
{
    /// <summary>
    /// Generic exception from configuration managers and factories.
    /// </summary>
    [Serializable]
    public class ConfigurationException : Exception, IDisposable
    {
        #region Members
        /// <summary>
        /// Exception from configuration managers and factories. It carries a numeric status code
        /// and a DiagnosticInfo alongside the message.
        /// </summary>
        protected DiagnosticInfo _DiagnosticInfo;
        /// <summary>
        /// Default status code, used by every constructor that is not given one.
        /// </summary>
        protected uint _StatusCode = FDAStatusCodes.Bad;
        #endregion
        
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the ConfigurationException class.
        /// </summary>
        public ConfigurationException ( ) : this ( FDAStatusCodes.Bad, string.Empty )
        {
        }


        /// <summary>
        /// Initializes a new instance of the ConfigurationException class.
        /// </summary>
        /// <param name="statusCode">StatusCode for this Exception.</param>
        public ConfigurationException ( uint statusCode ) : this ( statusCode, string.Empty )
        {
        }


        /// <summary>
        /// Initializes a new instance of the ConfigurationException class.
        /// </summary>
        /// <param name="message">Message for this Exception.</param>
        public ConfigurationException ( string message ) : this ( FDAStatusCodes.Bad, message )
        {
        }


        /// <summary>
        /// Initializes a new instance of the ConfigurationException class.
        /// </summary>
        /// <param name="statusCode">StatusCode for this Exception.</param>
        /// <param name="message">Message for this Exception.</param>
        public ConfigurationException ( uint statusCode, string message ) : base ( message )
        {
            // This constructor gives the diagnostic the same code as the exception.
            _StatusCode = statusCode;
            // The parameterless and message-only constructors chain here with Bad, so their
            // diagnostic is also created here and also carries Bad.
            _DiagnosticInfo = new DiagnosticInfo ( statusCode );
        }


        /// <summary>
        /// Initializes a new instance of the ConfigurationException class.
        /// </summary>
        /// <param name="message">Message for this Exception.</param>
        /// <param name="innerException">Inner Exception for this Exception.</param>
        public ConfigurationException ( string message, Exception innerException ) : this ( FDAStatusCodes.Bad, message, innerException )
        {
        }


        /// <summary>
        /// Initializes a new instance of the ConfigurationException class.
        /// </summary>
        /// <param name="statusCode">StatusCode for this Exception.</param>
        /// <param name="message">Message for this Exception.</param>
        /// <param name="innerException">Inner Exception for this Exception.</param>
        public ConfigurationException ( UInt32 statusCode, string message, Exception innerException ) : base ( message, innerException )
        {
            _StatusCode = statusCode;
            // The message-and-inner constructor chains here with Bad. The inner exception's own
            // status, if it has one, is not copied, and both codes come from statusCode.
            _DiagnosticInfo = new DiagnosticInfo ( statusCode );
        }


        /// <summary>
        /// Initializes a new instance of the ConfigurationException class.
        /// </summary>
        /// <param name="statusCode">StatusCode for this Exception.</param>
        /// <param name="info">Diagnostic information for this Exception.</param>
        public ConfigurationException ( uint statusCode, DiagnosticInfo info ) : this ( statusCode, string.Empty, info )
        {
        }


        /// <summary>
        /// Initializes a new instance of the ConfigurationException class.
        /// </summary>
        /// <param name="statusCode">StatusCode for this Exception.</param>
        /// <param name="message">Message for this Exception.</param>
        /// <param name="info">Diagnostic information for this Exception.</param>
        public ConfigurationException ( uint statusCode, string message, DiagnosticInfo info ) : base ( message )
        {
            // The info is stored as given. Its own code may differ from statusCode, and StatusCode
            // reports statusCode.
            _StatusCode = statusCode;
            // Nothing is read from info here, so a null info is accepted, and DiagnosticInfo then
            // returns null even before Dispose.
            _DiagnosticInfo = info;
        }


        /// <summary>
        /// Initializes a new instance of the ConfigurationException class.
        /// </summary>
        /// <param name="info">Diagnostic information for this Exception.</param>
        public ConfigurationException ( DiagnosticInfo info )
        {
            // The status code is read from the info, so info must not be null. The message is the
            // base Exception default.
            _DiagnosticInfo = info;
            _StatusCode = _DiagnosticInfo . StatusCode . Code;
        }
        #endregion
        
        
        #region Helper Members
        /// <summary>
        /// Returns null after Dispose.
        /// </summary>
        public DiagnosticInfo DiagnosticInfo { get { return _DiagnosticInfo; } }

        /// <summary>
        /// Every constructor assigns the field, so this is the statusCode passed in, or the info's
        /// own code when only info is given; the field initializer is always overwritten.
        /// </summary>
        public uint StatusCode { get { return _StatusCode; } }
        #endregion

        
        #region IDisposable Members
        /// <summary>
        /// Public implementation of the Dispose pattern callable by consumers.
        /// </summary>
        public void Dispose ( )
        {
            // Dispose may be called more than once; each call only sets the diagnostic reference
            // to null again. No finalizer is declared in this class, but suppressing finalization
            // still covers a subclass that adds one.
            Dispose ( true );
            GC . SuppressFinalize ( this );
        }


        /// <summary>
        /// Protected implementation of the Dispose pattern callable by consumers or 
        /// garbage collector.
        /// </summary>
        /// <param name="isDisposable">
        /// True to dispose the managed resources, when false it indicates we should not access managed 
        /// resources. This happens when finalizer thread executes the dispose.
        /// </param> 
        protected virtual void Dispose ( bool isDisposable )
        {
            // With false nothing is touched, since code run from a finalizer must not reach other
            // managed objects.
            if ( isDisposable )
            {
                // Only the diagnostic is released. StatusCode keeps its value after Dispose.
                _DiagnosticInfo = null;
            }
        }
        #endregion
    }
}
