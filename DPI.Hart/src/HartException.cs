/*
 * A serializable exception that carries a 32-bit error code to ConfigurationException.
 */
using System;
using SOLRELIO.Common;
using SOLRELIO.Definitions;
namespace SOLRELIO.HART
{
    [Serializable]
    public class HartException:ConfigurationException
    {
        public HartException(UInt32 errorCode)
            : base(errorCode)
        {
        }
    }
}
