/*
 * Four ordinal names for the zero-based index values 0 through 3.
 */
namespace PRINENOR.LorsaVan.LicenseWizardUtility
{
    
    public enum FeaturesHexIndex
    {
        FIRST=0,
        SECOND=1,
        THIRD=2,
        FOURTH=3
    }
}
