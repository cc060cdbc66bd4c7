namespace SOLRELIO.DTM
{
	// This class is used to get the SystemGUILabel from the xml
	public class SystemGUILabel : FdtXmlParser
	{
		public SystemGUILabel(string schemaPath) : base(schemaPath)
		{
		}

		// Function that will get the guiLabel attribute
		public string GetGuiLabel()
		{
			string guiLabel = null;
            guiLabel = GetAttribute("fdt:systemGuiLabel", "SystemGuiLabel");
			
			// A missing or empty label is only logged, and null or empty is returned for the
			// caller to handle.
			if (string.IsNullOrEmpty(guiLabel))
			{
                Log.Error("SystemGUILabel::GetGuiLabel: guiLabel attribute is NULL,Failed to get fdt:systemGuiLabel attribute");
			}

			return guiLabel;
		}
	}
}
