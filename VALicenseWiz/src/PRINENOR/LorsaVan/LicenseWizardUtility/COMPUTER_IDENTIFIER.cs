/*
 * Three computer identifier choices, numbered 0 to 2 in declared order.
 */
namespace PRINENOR.LorsaVan.LicenseWizardUtility
{
    public enum COMPUTER_IDENTIFIER { UHD = 0, UBD, UPD };

}
