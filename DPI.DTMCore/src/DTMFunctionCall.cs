
namespace SOLRELIO.DTM
{
    /// <summary>
    /// DTMFunctionCall Class Fetch & Sets data to DTM Function Call xml file
    /// Classname          : DTMFunctionCall
    /// Base Class         : FdtXmlParser
    /// Description        : This class Fetch & Sets data to DTM Function Call xml file
    /// </summary>
    public class DTMFunctionCall : FdtXmlParser
    {
        #region localVaribles

        /// <summary>
        /// Overwritten by every read of FunctionID, so it holds only the last parsed result and
        /// serves as no cache.
        /// </summary>
        private int functionId = -1;

        #endregion localVariable

        #region Constructor

        public DTMFunctionCall(string schemaPath) : base(schemaPath)
        {

        }
        #endregion Constructor

        #region Properties

        public int FunctionID
        {
            set
            {
                // The update result is discarded, so a failed write goes unnoticed by callers of
                // the setter.
                UpdateAttribute("functionId",
                        value.ToString(),
                        "FDTFunctionCall");
            }
            get
            {
                // The getter reads "func:functionId" while the setter writes "functionId"; the two
                // names must both be kept in mind when changing either.
                string sFuctionID = GetAttribute("func:functionId", "FDTFunctionCall");

                // A missing or non-numeric attribute yields -1, which callers use as the "no
                // function" value.
                if (!int.TryParse(sFuctionID, out functionId))
                {
                    // TryParse has already set functionId to 0 when this runs, so the logged
                    // number is 0.
                    Log.Error(string.Format("DTMFunctionCall::FunctionID: Failed to intialize {0} attribute, FdtXmlParser Pointer is NULL", functionId));
                    functionId = -1;
                }
                return functionId;
            }
        }
        #endregion

    }
}
