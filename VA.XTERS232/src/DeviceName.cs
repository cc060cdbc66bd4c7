/*
 * Defines five device-name string constants, and each constant's value is the same text as its
 * identifier.
 */
namespace PRINENOR.XTERS232
{
    public class DeviceName
    {
        public const string XTE3000 = "XTE3000";
        public const string ICON3000 = "ICON3000";
        public const string ICON2000 = "ICON2000";
        public const string EFS = "EFS";
        public const string F01 = "F01";

    }
}
