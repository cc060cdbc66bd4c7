/*
 * Holds display text for numbered status codes, the number being part of each constant's name; 1,
 * 8 and 10 to 15 have no constant, and Undefined carries no number.
 */
namespace SOLRELIO.XTERS232
{
    public class StatusCodeConstants
    {
        public const string StatusCode0 = "No Command-Specific Errors";

        public const string StatusCode2 = "Invalid Selection";

        public const string StatusCode3 = "Passed Parameter Too Large";

        public const string StatusCode4 = "Passed Parameter Too Small";

        public const string StatusCode5 = "Too Few Data Bytes Received";

        public const string StatusCode6 = "Field Device Specific Error";

        public const string StatusCode7 = "In Write Protect Mode";

        public const string StatusCode9 = "Internal Device Peripherals’ Communication Error ";

        public const string StatusCode16 = "Access Restricted";

        public const string Undefined = "Undefined";

    }
}
