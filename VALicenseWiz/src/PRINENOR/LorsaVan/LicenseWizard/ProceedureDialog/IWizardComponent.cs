/*
 * Contract for wizard steps exposing KeyText, a Validated check and UpdateDetails.
 */
namespace PRINENOR.LorsaVan.LicenseWizard.ProceedureDialog
{
    public interface IWizardComponent
    {
        string KeyText { get; }
        bool Validated();
        bool UpdateDetails();
    }
}
