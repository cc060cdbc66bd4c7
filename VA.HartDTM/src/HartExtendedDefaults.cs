/*
 * Gives a default value for each setting named in HartDTMConstants, under the same member names,
 * leaving out the path and the element names. Every value is a string, so numeric defaults such as
 * "7" or "1000" must be parsed by whoever reads them.
 */
namespace SOLRELIO.HartDTM
{
    public class HartExtendedDefaults
    {        
        public const string HartVersion                             = "7";
        public const string PollingAddressRange                     = "1";
        /// <summary>
        /// The ShortTag and LongTag defaults are the attribute names themselves.
        /// </summary>
        public const string ShortTag                                = "shortTag";
        public const string LongTag                                 = "longTag";
        public const string AddressingMode                          = "0";
        public const string IPAddress                               = "0.0.0.0";
        public const string Port                                    = "0";
        public const string IPProtocolVersion                       = "0";
        public const string NetworkID                               = "1000";
        public const string LongAddressByte1                        = "10";
        public const string LongAddressByte2                        = "11";
        public const string LongAddressByte3                        = "12";
        public const string LongAddressByte4                        = "13";
        public const string LongAddressByte5                        = "14";
        public const string ActiveProtocolId                        = "0";           

    }
}
