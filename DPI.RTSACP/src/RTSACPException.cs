using System;
using SOLRELIO.Definitions;

namespace SOLRELIO.RTSACP
{
    /// <summary>
    /// RTSACP Generic exception
    /// </summary>
    [Serializable]
    public class RTSACPException : ConfigurationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RTSACPException"/> class.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        public RTSACPException(uint errorCode)
            : base(errorCode)
        {
        }
    }
}
