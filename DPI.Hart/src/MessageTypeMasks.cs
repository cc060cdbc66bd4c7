/*
 * Each mask is a distinct single bit, so masks can be combined with OR and tested with AND.
 */
namespace SOLRELIO.HART
{
    internal enum MessageTypeMasks : int
    {
        HMT_RESPONSE_TO_US_MASK = 0x01,
        HMT_OTHER_REQUEST_MASK = 0x02,
        HMT_RESPONSE_TO_OTHER_MASK = 0x04,
        HMT_BURST_TO_US_MASK = 0x08,
        HMT_BURST_TO_OTHER_MASK = 0x10,
    }
}
