using System;

namespace SOLRELIO.Configuration
{
    /// <summary>
    /// Adds TargetType, which carries no XML attribute and is set in code.
    /// </summary>
    [Serializable]
    public class ElementTypeDefinition : ElementDefinition
    {
        #region Public Properties

        /// <summary>
        /// Get or sets the target type.
        /// </summary>
        public System.Type TargetType
        {
            get;
            set;
        }
        #endregion 

    }
}
