
namespace SOLRELIO.DTM
{
    /// <summary>
    /// DTMGetFunctions Class Fetch & Sets data to DTM Get Functions xml file.
    /// Classname          : DTMGetFunctions
    /// Base Class         : FdtXmlParser
    /// Description        : This class Fetch & Sets data to DTM Get Functions xml file.
    /// </summary>
    public class DTMGetFunctions : FdtXmlParser
    {
        #region Constructor
        public DTMGetFunctions(string schemaPath) : base(schemaPath)
        {

        }
        #endregion

        #region Member Functions
        /// <summary>
        /// The attribute is read from the root element only, not from any child.
        /// </summary>
        public string GetOperationPhase()
        {
            //Get the opertation phase of DTM function
            string operationPhase = GetAttribute("operationPhase", _FDTRootNode);
            // An empty result is logged but still returned, so callers must handle an empty phase
            // themselves.
            if (string.IsNullOrEmpty(operationPhase))
            {
                // The value formatted here is the empty or null phase itself, so the message shows
                // no name.
                Log.Error(string.Format("DTMGetFunctions::GetOperationPhase: Failed to get {0} attribute", operationPhase));
            }
            return operationPhase;
        }
        #endregion
    }
}
