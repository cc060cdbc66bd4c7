/*
 * Maps HART command-specific status code numbers, carried in each constant's name, to fixed
 * human-readable description strings.
 */
namespace SOLRELIO.HART
{
    /// <summary>
    /// Descriptions of the HART command specific status codes.
    /// </summary>
    public class StatusCodeConstants
    {
        /// <summary>
        /// Code 0 is the one entry describing the absence of an error; the others describe error
        /// conditions.
        /// </summary>
        public const string StatusCode0 = "No Command-Specific Errors";
        public const string StatusCode2 = "Invalid Selection";
        public const string StatusCode3 = "Passed Parameter Too Large";
        public const string StatusCode4 = "Passed Parameter Too Small";
        public const string StatusCode5 = "Too Few Data Bytes Received";
        public const string StatusCode6 = "Field Device Specific Error";
        public const string StatusCode7 = "In Write Protect Mode";
        public const string StatusCode9 = "Internal Device Peripherals’ Communication Error ";
        public const string StatusCode10 = "Slave in Manual Mode";
        public const string StatusCode16 = "Access Restricted";
        /// <summary>
        /// Undefined is not tied to a code number and holds generic text for codes that have no
        /// description here.
        /// </summary>
        public const string Undefined = "Undefined";
    }
}
