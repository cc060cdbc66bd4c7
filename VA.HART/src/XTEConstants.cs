/*
 * Assembly-internal constants with the same layout as RTSConstants, but different ID values.
 */
namespace PRINENOR.Hart
{
    internal class XTEConstants
    {
        public const int XTE3KManufactureId = 183;
        public const int XTE3KMUXManufactureId = 55;

        public const string ActTagName = "ACT";

    }
}
