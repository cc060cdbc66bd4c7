/*
 * PRIMARY sets bit 0x80 and SECONDARY leaves it clear.
 */
namespace SOLRELIO.HART
{
    enum MasterType : int
    {
        PRIMARY = 0x80,
        SECONDARY = 0x00
    }
}
