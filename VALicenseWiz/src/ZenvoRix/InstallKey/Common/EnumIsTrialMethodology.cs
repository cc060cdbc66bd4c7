/*
 * Trial check source; IsLorsaVanLicensed uses LocalOnly for both trial checks.
 */
namespace ZenvoRix.InstallKey.Common
{
    public enum EnumIsTrialMethodology
    {
        ServerThenLocal, LocalOnly, ServerOnly
    }

}
