/*
 * Reads the functions menu XML held by the FdtXmlParser base class to tell whether the function
 * with a given functionId may be printed. The document must already be loaded into the inherited
 * _FDTRootNode; if it is not, the lookup is skipped and false is returned.
 */
using System.Linq;
using System.Xml.Linq;

namespace SOLRELIO.DTM
{
    /// <summary>
    /// DTMFunctionsMenu Class Fetch & Sets data to DTM Functions Menu xml file
    /// Classname          : DTMFunctionsMenu
    /// Base Class         : FdtXmlParser
    /// Description        : This class Fetch & Sets data to DTM Functions Menu xml file
    /// </summary>
    public class DTMFunctionsMenu : FdtXmlParser
    {
        #region Constructor
        public DTMFunctionsMenu(string schemaPath) : base(schemaPath)
        {

        }
        #endregion

        #region memberfunctions
        public bool IsPrintEnabled(int functionID)
        {
            bool isPrintable = false;

            if (null != _FDTRootNode)
            {
            // Searches descendants at every depth, not just direct children, and takes the first
            // whose functionId text equals the decimal form of functionID, so 7 matches
            // functionId="7".
            XElement element = (from D in _FDTRootNode.Descendants()
                                where (D.Attribute("functionId") != null)
                                && ((D.Attribute("functionId").Value == functionID.ToString()))
                                select D).FirstOrDefault();
            if (element != null)
            {
                XAttribute attr = element.Attribute("printable");
                if (null == attr)
                {
                    // printableStandardFunction is consulted only when printable is absent
                    // altogether, not when printable is present but empty.
                    attr = element.Attribute("printableStandardFunction");
                }

                if (attr != null && false == string.IsNullOrEmpty(attr.Value))
                {
                    // Only the exact text "1" enables printing; "true", "0" or an empty value
                    // leave the result false.
                    isPrintable = (attr.Value == "1") ? true : false;
                }
            }
            else
            {
                Log.Error(string.Format("DTMFunctionsMenu::IsPrintEnabled: Unable to find the function for the function ID = {0} ", functionID));
            }
            }
            else
            {
                Log.Error(string.Format("DTMFunctionsMenu::IsPrintEnabled: Unable to find the function for the id {0} ", functionID));
            }
            return isPrintable;
        }
        #endregion
    }
}
