/*
 * Configuration exception for this protocol, built from a numeric error code.
 */
using System;

namespace SOLRELIO.XTERS232
{
    [Serializable]
    public class XTERS232Exception : SOLRELIO.Definitions.ConfigurationException
    {
        public XTERS232Exception(uint errorCode) : base(errorCode) { }
    }
}
