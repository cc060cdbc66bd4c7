/*
 * Exposes whether an item can print, plus its title, text, unit, status and description strings.
 */
namespace SOLRELIO.Print
{
    public interface IPrintable
    {
        bool canPrint();
        string getTitle();
        string getText();
        string getUnitText();
        string getStatus();
        string getDescription();
    }
}
