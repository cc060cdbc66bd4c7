/*
 * Integer result codes: zero means success and each failure kind is negative.
 */
namespace SOLRELIO.HART
{
    enum MessageReturnCodes : int
    {
        HMSG_SUCCESS = 0,
        HMSG_NO_RESPONSE = -1,
        HMSG_COMM_ERROR = -2,
        HMSG_FAILURE = -3
    }
}
