namespace PRINENOR.Core
{
    using System;
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;

    /// <summary>
    /// Definition for the Advanced Block Element
    /// </summary>
    [Serializable]
    public class AdvancedBlockDefinition : ControlDefinition
    {
        /// <summary>
        /// Gets or sets the normal mode command name.
        /// </summary>
        /// <value>The normal mode command name.</value>
        [ConfigXMLFieldAttribute("normalMode")]
        public String NormalMode { get; set; }

        /// <summary>
        /// Gets or sets the actual mode command name.
        /// </summary>
        /// <value>The actual mode command name.</value>
        [ConfigXMLFieldAttribute("actualMode")]
        public String ActualMode { get; set; }

        /// <summary>
        /// Gets or sets the permited mode command name.
        /// </summary>
        /// <value>The permited mode command name.</value>
        [ConfigXMLFieldAttribute("permitedMode")]
        public String PermitedMode { get; set; }

        /// <summary>
        /// Gets or sets the target mode command name.
        /// </summary>
        /// <value>The target mode command name.</value>
        [ConfigXMLFieldAttribute("targetMode")]
        public String TargetMode { get; set; }

        /// <summary>
        /// Gets or sets the found target mode command name.
        /// </summary>
        /// <value>The found target mode command name.</value>
        [ConfigXMLFieldAttribute("foundTargetMode")]
        public String FoundTargetMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is contains block button.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is contains block button; otherwise, <c>false</c>.
        /// </value>
        [ConfigXMLFieldAttribute("isContainsBlockButton")]
        public Boolean IsContainsBlockButton { get; set; }

        /// <summary>
        /// Gets or sets the header visibility state
        /// </summary>
        /// <value>The header visibility.</value>
        [ConfigXMLFieldAttribute("isHeaderVisibility")]
        public bool IsHeaderVisibility { get; set; }

        /// <summary>
        /// Gets or sets the name of the parameter widget name.
        /// </summary>
        /// <value>The name of the parameter widget.</value>
        [ConfigXMLFieldAttribute("parameterWidgetName")]
        public String ParameterWidgetName { get; set; }


    }//End of class
}//End of namespace
