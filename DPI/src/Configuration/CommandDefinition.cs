using System;

namespace SOLRELIO.Configuration
{
    /// <summary>
    /// Class that encapsulates a command. A Command in this context is the element 
    /// to define a command - It is only a definition, has no context of a flow / group. 
    /// And hence has no "parent" - the association / link to its parent is defined 
    /// at the tree objects since a Command could under more than one Group
    /// </summary>
    [System.Serializable]
    public class CommandDefinition : ElementDefinition
    {
        #region Fields
        protected Int32 _WriteDelay;
        #endregion

        #region Properties

        /// <summary>
        /// WriteDelay value
        /// </summary>
        [ConfigXMLField("writeDelay")]
        public Int32 WriteDelay
        {
            get { return _WriteDelay; }
            set { _WriteDelay = value; }
        }
        #endregion
    }
}
