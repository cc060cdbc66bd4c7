/*
 * Enumerates delayed-response states, each with a fixed single-byte code.
 */
namespace SOLRELIO.XTERS232
{
    public enum DelayedResponse
    {
        Busy        = 0x20,
        Initiate    = 0x21,
        Running     = 0x22,
        Dead        = 0x23,
    }
}
