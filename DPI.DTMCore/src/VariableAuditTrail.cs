namespace SOLRELIO.DTM
{
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// The VariableAuditTrail class contains methods to get updated
    /// Audit trail XML with device variable values.
    /// </summary>
    public class VariableAuditTrail : FdtXmlParser
    {
        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the VariableAuditTrail class.
        /// </summary>
        /// <param name="schemaPath">XSD file location path.</param>
        public VariableAuditTrail(string schemaPath) : base(schemaPath)
        {
        }
        #endregion Constructors

        #region Public Methods (2)

        /// <summary>
        /// The LoadFromFile method is used to load xml from a file.
        /// </summary>
        /// <param name="xmlFilePath"> Xml file path.</param>
        /// <returns>A Boolean value indicating whether the file is loaded.</returns>
        public override bool LoadFromFile(string xmlFilePath)
        {
            // The load result is overwritten by the removal result, so a failed load is detected
            // only because the removal then fails.
            bool status = base.LoadFromFile(xmlFilePath);
            // Any template AuditTrailEvent is removed so that only events added later appear in
            // the document.
            status = this.RemoveElement("AuditTrailEvent");
            if (!status)
            {
                Log.Error(string.Format("VariableAuditTrail::LoadFromFile: Failed to load the XML resource file from the Path {0}", xmlFilePath));
            }
            return status;
        }

        /// <summary>
        /// The AddVariableEvent method is used to add a set of attributes to the
        /// XML.
        /// </summary>
        /// <param name="name">Device variable names.</param>
        /// <param name="oldValue">Device variable's old value.</param>
        /// <param name="newValue">Device variable's new value.</param>
        /// <returns> A Boolean value indicating whether the variable was added
        /// properly.</returns>
        public bool AddVariableEvent(string name, string oldValue, string newValue)
        {
            //Create Element.
            XElement rootElement = this.CreateElement("AuditTrailEvent");
            // Creation failures in this method are only logged. A null element then throws when it
            // is added to or used further down.
            if (rootElement == null)
            {
                Log.Error("VariableAuditTrail::AddVariableEvent: Failed to create element AuditTrailEvent");
            }

            if (this._FDTRootNode == null)
            {
                Log.Error("VariableAuditTrail::AddVariableEvent: Failed to create fdtRootNode");
                return false;
            }

            // Every call appends a new AuditTrailEvent, so one event is recorded per variable
            // change.
            this._FDTRootNode.Add(rootElement);

            // Add attribute.
            bool status = this.AddAttribute("fdt:descriptor", "Device variable change history", rootElement);
            if (!status)
            {
                Log.Error("VariableAuditTrail::AddAttribute: Failed to Add fdt:descriptor attribute to element auditTrailEvent");
            }

            //Update DisplayVariable.
            XElement displayVarElement = this.CreateElement("AuditTrailVariableEvent");
            if (displayVarElement == null)
            {
                Log.Error("VariableAuditTrail::AddVariableEvent: Failed to create AuditTrailVariableEvent Element, auditTrailVariableEvent attribute is NULL");
            }
            rootElement.Add(displayVarElement);

            // Update Display Variable Value Attribute.
            status = this.AddAttribute("fdt:name", name, displayVarElement);
            if (!status)
            {
                Log.Error("VariableAuditTrail::AddVariableEvent: Failed to Add fdt:name attribute");
            }

            //Add Attribute ChangedFrom.
            XElement changedFromElem = this.CreateElement("ChangedFrom");
            if (changedFromElem == null)
            {
                Log.Error("VariableAuditTrail::AddVariableEvent: Failed to Create ChangedFrom Element");
            }

            // Update AuditTrailVariableFrom.
            XElement auditTrailVariableFromAttr = this.CreateElement("AuditTrailVariable");
            if (auditTrailVariableFromAttr == null)
            {
                Log.Error("VariableAuditTrail::AddVariableEvent: Failed to Create auditTrailVariableFrom Element");
            }

            // Set Audit Trail From Display Value.
            status = this.AddAttribute("fdt:display", oldValue, auditTrailVariableFromAttr);
            if (!status)
            {
                Log.Error("VariableAuditTrail::AddVariableEvent: Failed to Add fdt:display Element");
            }
            // The old value sits under ChangedFrom and the new value under ChangedTo, each wrapped
            // in its own AuditTrailVariable.
            changedFromElem.Add(auditTrailVariableFromAttr);
            displayVarElement.Add(changedFromElem);

            //Add Attribute ChangedTo.
            XElement changedToElement = this.CreateElement("ChangedTo");
            if (changedToElement == null)
            {
                Log.Error("VariableAuditTrail::AddVariableEvent: Failed to Create ChangedTo Element");
            }

            //Update auditTrailVariableTo.
            XElement auditTrailVariableToElement = this.CreateElement("AuditTrailVariable");
            if (auditTrailVariableToElement == null)
            {
                Log.Error("VariableAuditTrail::AddVariableEvent: Failed to Create auditTrailVariableTo Element");
            }

            // Set Audit Trail To Display Value.
            status = this.AddAttribute("fdt:display", newValue, auditTrailVariableToElement);
            if (!status)
            {
                Log.Error("VariableAuditTrail::AddVariableEvent: Failed to Add fdt:display attribute");
            }
            changedToElement.Add(auditTrailVariableToElement);
            displayVarElement.Add(changedToElement);

            // Only the result of the last attribute write is returned.
            return status;
        }
        #endregion Public Methods
    }
}
