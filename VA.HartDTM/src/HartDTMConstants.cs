/*
 * Holds string constants only: camelCase names such as hartVersion, port and longAddressByte1 to
 * longAddressByte5, a few PascalCase names such as FdtHartExtension and HartDeviceAddress, and one
 * relative folder path. Nothing is computed, so changing a value changes it for every place that
 * references the constant.
 */
namespace SOLRELIO.HartDTM
{    
    public class HartDTMConstants
    {        
        #region Hart DTM constants

        /// <summary>
        /// Begins and ends with a backslash, so it can be placed between a root directory and a
        /// file name without adding separators; the backslashes make it a Windows-style path.
        /// </summary>
        public const string Hart_Wireless_SchemaPath                ="\\AppData\\DTM\\";
        public const string HartExtension                           = "FdtHartExtension";
        public const string HartNetworkData                         = "HartNetworkData";
        public const string HartVersion                             = "hartVersion";
        public const string PollingAddressRange                     = "pollingAddressRange";
        public const string HartDeviceAddress                       = "HartDeviceAddress";
        public const string ShortTag                                = "shortTag";
        public const string LongTag                                 = "longTag";
        public const string AddressingMode                          = "addressingMode";        
        public const string IPAddress                               = "ipAddress";
        public const string Port                                    = "port";
        public const string IPProtocolVersion                       = "ipProtocolVersion";
        public const string NetworkID                               = "networkID";
        public const string LongAddressByte1                        = "longAddressByte1";
        public const string LongAddressByte2                        = "longAddressByte2";
        public const string LongAddressByte3                        = "longAddressByte3";
        public const string LongAddressByte4                        = "longAddressByte4";
        public const string LongAddressByte5                        = "longAddressByte5";
        public const string ActiveProtocolId                        = "activeProtocolId";                

        #endregion
    }
}
