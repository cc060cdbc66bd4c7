/*
 * Assembly-internal constants: two manufacturer ID numbers and the tag name "ACT".
 */
namespace PRINENOR.Hart
{
    internal class RTSConstants
    {
        public const int RTSManufactureId = 160;
        public const int RTSMUXManufactureId = 32;

        public const string ActTagName = "ACT";

    }
}
