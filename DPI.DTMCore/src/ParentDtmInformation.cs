namespace SOLRELIO.DTM
{
    using System;
    using System.Xml.Linq;

    /// <summary>
    /// The ParentDtmInformation class contains methods for loading an XML and to get
    /// parent device attributes.
    /// </summary>
    public class ParentDtmInformation : FdtXmlParser
    {
        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the ParentDtmInformation class.
        /// </summary>
        /// <param name="schemaPath"> Schema path.</param>
        public ParentDtmInformation(string schemaPath) : base(schemaPath)
        {
        }
        #endregion Constructors

        #region Public Methods (2)

        /// <summary>
        /// The GetParentDeviceTag method is used to get the parent device tag attribute.
        /// </summary>
        /// <returns>Parent device tag.</returns>
        public string GetParentDeviceTag()
        {
            // Returns null or empty when the DtmDevice element or the attribute is absent. Callers
            // must handle both cases.
            string parentDeviceTag = this.GetAttribute("fdt:tag", "DtmDevice");
            if (string.IsNullOrEmpty(parentDeviceTag))
            {
                Log.Error("DtmParameter::GetParentDeviceTag: Failed to get deviceTag attribute");
            }
            return parentDeviceTag;
        }

        /// <summary>
        /// The GetParentDeviceChannel method is used to get the parent device channel
        /// attribute.
        /// </summary>
        /// <returns>Parent device channel name.</returns>
        public string GetParentDeviceChannel()
        {
            string parentDeviceChannel = string.Empty;

            //Get channel reference element.
            XElement channelRefsElement = this.GetElement("fdt:ChannelReferences");
            if (channelRefsElement == null)
            {
                Log.Error("DtmParameter::GetParentDeviceChannel:Unable to get channel references element, returning empty string.");
                return parentDeviceChannel;
            }

            //Get Attribute.
            XElement channelRefElement = this.GetElement("fdt:ChannelReference", channelRefsElement);
            if (channelRefElement == null)
            {
                Log.Error("DtmParameter::GetParentDeviceChannel:Unable to get channel references element, returning empty string.");
                return parentDeviceChannel;
            }

            //Get Attribute.
            parentDeviceChannel = this.GetAttribute("idref", channelRefElement);
            // An empty string is returned when the element is missing. When the attribute is
            // absent, GetAttribute's result is passed on unchanged.
            if (string.IsNullOrEmpty(parentDeviceChannel))
            {
                Log.Error("DtmParameter::GetParentDeviceTag: Failed to get channel reference attribute");
            }
            return parentDeviceChannel;
        }

        /// <summary>
        /// The Dispose method releases the resource used by this instance.
        /// </summary>
        /// <param name="isDisposable"> Boolean value indicating whether to release
        /// the managed resource or not.</param>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                base.Dispose(isDisposable);
            }
        }
        #endregion Public Methods
    }
}
