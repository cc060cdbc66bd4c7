namespace SOLRELIO.DTM
{
    using System;
    using System.Linq;
    using System.Xml.Linq;
    using SOLRELIO.DTMDevice;

    /// <summary>
    /// The DtmParentTag class contains methods for loading an XML and getting
    /// the Sub-Device DTM ParentSystem tag information attributes.
    /// </summary>
    public class DTMParentTag : FdtXmlParser
    {
        /// <summary>
        /// Initializes a new instance of the DtmParentTag class.
        /// </summary>
        /// <param name="schemaPath"> Schema path.</param>
        public DTMParentTag(string schemaPath) : base(schemaPath)
        {
        }

        /// <summary>
        /// The LoadXml method is used to load xml string.
        /// </summary>
        /// <param name="xmlString">Xml string in string format.</param>
        /// <returns> A Boolean value indicating whether the xml string has been loaded
        /// in XML document.</returns>
        public override bool LoadXml(string xmlString)
        {
            // A document that parses but has no DtmParentList element is still reported as a
            // failed load.
            bool status = base.LoadXml(xmlString);
            if (status)
            {
                XElement parentSystemListElement = this.GetElement("DtmParentList");
                if (parentSystemListElement == null)
                {
                    Log.Error(String.Format("DTMParentTag::LoadXml:Failed to read the element(DtmParentList) from the xml {0}", xmlString));
                    status = false;
                }
            }
            else
            {
                Log.Error(String.Format("DTMParentTag::LoadXml:Failed to load the xml {0}", xmlString));
            }
            return status;
        }

        /// <summary>
        /// The GetParentSystemTag method is used to get the parent system tag value.
        /// </summary>
        /// <returns> A XML element value.</returns>
        public string GetParentSystemTag()
        {
            // Returns an empty string when the list is missing. It can also return null when no
            // element carries the attribute, because GetAttribute's null result is kept.
            string systemTag = string.Empty;
            XElement parentSystemListElement = this.GetElement("DtmParentList");
            if (parentSystemListElement == null)
            {
                Log.Error("DTMParentTag::GetParentSystemTag:Failed to get the parent systemTag, root node is null");
                return systemTag;
            }

            // The loop never breaks, so when there are several parents the tag of the last one
            // wins.
            foreach (XElement dtmParentElem in parentSystemListElement.Elements())
            {
                if (dtmParentElem != null)
                {
                    systemTag = this.GetAttribute("systemTag", dtmParentElem);
                    // When the parent element itself has no systemTag, the tag of its last child
                    // element is used instead.
                    if (systemTag == null)
                    {
                        foreach (XElement systemElement in dtmParentElem.Elements())
                        {
                            if (systemElement != null)
                            {
                                systemTag = this.GetAttribute("systemTag", systemElement);
                            }
                        }
                    }
                }
            }
            return systemTag;
        }

        /// <summary>
        /// The Dispose method releases all the resources used by this instance.
        /// </summary>
        /// <param name="isDisposable">A Boolean value indicating whether to release the
        /// managed resource or not.</param>
        protected override void Dispose(bool isDisposable)
        {
            // Base cleanup runs only for explicit disposal. The finalizer path does nothing here.
            if (isDisposable)
            {
                base.Dispose(isDisposable);
            }
        }
    }
}
