/*
 * Named failure codes, stored as long, that results can be compared with to tell denied writes
 * from communication errors, including raw HART command cases.
 */
namespace SOLRELIO.DortaTro
{
    public class AMSErrorCode
    {
        public const long WRITE_ACCESS_DENIED_ERROR = -2147024891;
        public const long COMM_ERROR_CODE = -2147807235;
        public const long HART_RAWCOMMAND_WRITE_ACCESS_DENIED_ERROR = -2147942405;
        public const long HART_RAWCOMMAND_COMM_ERROR = -3221487623;
        public const long HART_RAWCOMMAND_COMM_ERROR1 = -2147160061;
        public const long HART_RAWCOMMAND_COMM_ERROR2 = -2147160060;
    }
}
