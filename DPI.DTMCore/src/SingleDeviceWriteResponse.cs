/*
 * Builds the XML response for a single-device write on top of FdtXmlParser. LoadFromFile loads a
 * template and drops its DtmItem element. After that, each successful call to one of the three Add
 * methods appends one finished DtmItem under DtmItemList. Every DtmItem has a TimeStamp and a
 * Quality child, then either a typed fdt:Variant value or an ItemError holding a communication
 * error or a text description. The Add methods need LoadFromFile to have run first, or GetElement
 * has no DtmItemList to return.
 */
using System.Xml.Linq;

namespace SOLRELIO.DTM
{
	// This class is used to create the Single Device Write Value Response Xml.
	internal class SingleDeviceWriteResponse : FdtXmlParser
	{
		public SingleDeviceWriteResponse(string schemaPath) : base(schemaPath)
		{
		}

		// Function that will load the Single Device Write Value Response Xml.
		public override bool LoadFromFile(string xmlFilePath)
		{
			// The status from the base load is overwritten on the next line, so the return value
			// and the log message depend only on the RemoveElement outcome.
			bool bStatus = base.LoadFromFile(xmlFilePath);

			//Removing Element dtmItem as it repeats itself
			bStatus = RemoveElement("DtmItem");
			// A false result here is logged with the file path and returned, but the caller gets
			// no other sign of which step failed.
			if (!bStatus)
			{
				Log.Error(string.Format("SingleDeviceWriteResponse::LoadFromFile: Failed to Load the Xml Resource file from the path {0}", xmlFilePath));
			}

			return bStatus;
		}

		// Function that will add the item tag to the Xml.
		public bool AddDtmItemInfo(string id, string timeStamp, string qualityBits, string dataType, string numberData)
		{
            //Creating Dtm Items Element ( container for all Dtm Item sub-elements)
            var dtmItemElement = CreateElement("DtmItem");
			
            // A failure to create an element returns false before anything is attached to
            // DtmItemList, so the document is left unchanged.
            if (dtmItemElement == null)
			{
				Log.Error("SingleDeviceWriteResponse::AddDtmItemInfo: Failed to Create DtmItem Element, Returning False");
				return false;
			}
			
            // A failed attribute is only logged and the method goes on, so a DtmItem can be
            // appended without its fdt:id and still return true.
            bool bStatus = AddAttribute("fdt:id", id, dtmItemElement);
			if (!bStatus)
			{
                Log.Error("SingleDeviceWriteResponse::AddDtmItemInfo: Failed to add id attribute");
			}

            //Creating Dtm Item Time ( container for all Dtm Item Time sub-elements)
            var timeStampElement = CreateElement("TimeStamp");
			if (timeStampElement == null)
			{
                Log.Error("SingleDeviceWriteResponse::AddDtmItemInfo: timeStampElement attribute is NULL,Failed to Create TimeStamp Element");
				return false;
			}
			// Children are attached to the detached DtmItem as they are built, and the whole item
			// joins the list only at the end of the method.
			dtmItemElement.Add(timeStampElement);
			
            bStatus = AddAttribute("fdt:time", timeStamp, timeStampElement);
			if (!bStatus)
			{
				Log.Error("SingleDeviceWriteResponse::AddDtmItemInfo: Failed to add time attribute");
			}

            //Creating Quality Element
            var qualityElement = CreateElement("Quality");
			if (qualityElement == null)
			{
				Log.Error("SingleDeviceWriteResponse::AddDtmItemInfo: qualityElement attribute is NULL,Failed to Create Quality Element");
				return false;
			}
			dtmItemElement.Add(qualityElement);
			
            bStatus = AddAttribute("qualityBits", qualityBits, qualityElement);
			if (!bStatus)
			{
				Log.Error("SingleDeviceWriteResponse::AddDtmItemInfo: Failed to add qualityBits attribute");
			}

            //Creating Variant Element ( container for all Variant sub-element)
            var variantElement = CreateElement("fdt:Variant");
			if (variantElement == null)
			{
				Log.Error("SingleDeviceWriteResponse::AddDtmItemInfo: variantElement attribute is NULL,Failed to Create fdt:Variant Element");
				return false;
			}
			dtmItemElement.Add(variantElement);
			bStatus = AddAttribute("dataType", dataType, variantElement);
			if (!bStatus)
			{
				Log.Error("SingleDeviceWriteResponse::AddDtmItemInfo: Failed to add dataType attribute");
			}

			// Addning number/string/time element to the Single Device Xml
			XElement innerVariantElement;
			// The match is exact and case-sensitive. For example, "int" yields fdt:NumberData,
			// "Int" matches no branch, and any unlisted type leaves fdt:Variant with only its
			// dataType attribute and no value child.
			if (dataType == "byte" || dataType == "int" || dataType == "float")
			{
				var numberDataElement = CreateElement("fdt:NumberData");

				if (numberDataElement == null)
				{
					Log.Error("SingleDeviceWriteResponse::AddDtmItemInfo: numberDataElement attribute is NULL,Failed to Create fdt:NumberData Element");
					return false;
				}
				bStatus = AddAttribute("number", numberData, numberDataElement);
				if (!bStatus)
				{
					Log.Error("SingleDeviceWriteResponse::AddDtmItemInfo: Failed to add number attribute");
				}
				variantElement.Add(numberDataElement);
			}
			else if (dataType == "ascii" || dataType == "packedAscii")
			{
				var stringDataElement = CreateElement("fdt:StringData");
				if (stringDataElement == null)
				{
					Log.Error("SingleDeviceWriteResponse::AddDtmItemInfo: stringDataElement attribute is NULL,Failed to Create fdt:StringData Element");
					return false;
				}
				// The numberData parameter carries the value for every type, so for "ascii" it is
				// written as the string attribute.
				bStatus = AddAttribute("string", numberData, stringDataElement);
				if (!bStatus)
				{
					Log.Error("SingleDeviceWriteResponse::AddDtmItemInfo: Failed to add string attribute");
				}
				variantElement.Add(stringDataElement);
			}
			else if (dataType == "time" || dataType == "date")
			{
				var timeDataElement = CreateElement("fdt:TimeData");

				if (timeDataElement == null)
				{
					Log.Error("SingleDeviceWriteResponse::AddDtmItemInfo: timeDataElement attribute is NULL,Failed to Create fdt:TimeData Element");
					return false;
				}
				// For "time" and "date", the same value string goes into the time attribute of
				// fdt:TimeData.
				bStatus = AddAttribute("time", numberData, timeDataElement);
				if (!bStatus)
				{
					Log.Error("SingleDeviceWriteResponse::AddDtmItemInfo: Failed to add time attribute");
				}
				variantElement.Add(timeDataElement);
			}

			// Despite its name, this variable holds the DtmItemList container, and the finished
			// DtmItem is appended to it.
			innerVariantElement = GetElement("DtmItemList");
			if (innerVariantElement == null)
			{
				// If the template has no DtmItemList, the item is dropped and false is returned
				// without a log entry.
				return false;
			}
			innerVariantElement.Add(dtmItemElement);
			return true;
        }

		// Function that will add the ItemTag with communication Error as static text
		public bool AddDtmItemInfoWithComError(string id, string timeStamp, string qualityBits, string communicationError, string tag)
		{
            // This builds the same DtmItem, TimeStamp and Quality prefix as AddDtmItemInfo, but
            // puts an ItemError in place of the fdt:Variant value.
            var dtmItemElement = CreateElement("DtmItem");
			if (dtmItemElement == null)
			{
				return false;
			}
            bool bStatus = AddAttribute("fdt:id", id, dtmItemElement);
			if (!bStatus)
			{
				Log.Error("SingleDeviceWriteResponse::AddDtmItemInfoWithComError: Failed to add id attribute");
			}

            var timeStampElement = CreateElement("TimeStamp");
			if (timeStampElement == null)
			{
				Log.Error("SingleDeviceWriteResponse::AddDtmItemInfoWithComError: timeStampElement attribute is NULL,Failed to Create TimeStamp Element");
				return false;
			}
			dtmItemElement.Add(timeStampElement);

			bStatus = AddAttribute("fdt:time", timeStamp, timeStampElement);
			if (!bStatus)
			{
				Log.Error("SingleDeviceWriteResponse::AddDtmItemInfoWithComError: Failed to add time attribute");
			}

            var qualityElement = CreateElement("Quality");
			if (qualityElement == null)
			{
				Log.Error("SingleDeviceWriteResponse::AddDtmItemInfoWithComError: qualityElement attribute is NULL,Failed to Create Quality Element");
				return false;
			}
			dtmItemElement.Add(qualityElement);
			bStatus = AddAttribute("qualityBits", qualityBits, qualityElement);
			if (!bStatus)
			{
				Log.Error("SingleDeviceWriteResponse::AddDtmItemInfoWithComError: Failed to add qualityBits attribute");
			}

            var itemErrorElement = CreateElement("ItemError");
			if (itemErrorElement == null)
			{
				// This early return and the two that follow are not logged, unlike the TimeStamp
				// and Quality failures above.
				return false;
			}
			dtmItemElement.Add(itemErrorElement);

            // The communication error element is filled with its communicationError and tag
            // attributes before being attached under ItemError. If its creation fails, the
            // ItemError already added stays only in the unattached DtmItem.
            var comErrorElement = CreateElement("fdt:CommunicationError");
			if (comErrorElement == null)
			{
				return false;
			}
			bStatus = AddAttribute("communicationError", communicationError, comErrorElement);
			if (!bStatus)
			{
				Log.Error("SingleDeviceWriteResponse::AddDtmItemInfoWithComError: Failed to add communicationError attribute");
			}
			bStatus = AddAttribute("tag", tag, comErrorElement);
			if (!bStatus)
			{
				Log.Error("SingleDeviceWriteResponse::AddDtmItemInfoWithComError: Failed to add tag attribute");
			}
			itemErrorElement.Add(comErrorElement);

            // As in the other Add methods, the DtmItem reaches the response only at this point, so
            // one failed call adds nothing to the list.
            var dtmItemListElement = GetElement("DtmItemList");
			if (dtmItemListElement == null)
			{
				return false;
			}
			dtmItemListElement.Add(dtmItemElement);
			return true;
        }

		// Function that will add the ItemTag with Error as static text
		public bool AddDtmItemInfoWithError(string id, string timeStamp, string qualityBits, string errorDescription)
		{
            // This variant reports a text description through ItemError and ItemErrorDescription,
            // for errors that are not communication errors.
            var dtmItemElement = CreateElement("DtmItem");
			if (dtmItemElement == null)
			{
				return false;
			}
			bool bStatus = AddAttribute("fdt:id", id, dtmItemElement);
			if (!bStatus)
			{
				Log.Error("SingleDeviceWriteResponse::AddDtmItemInfoWithError: Failed to add id attribute");
			}

            var timeStampElement = CreateElement("TimeStamp");
			if (timeStampElement == null)
			{
				Log.Error("SingleDeviceWriteResponse::AddDtmItemInfoWithError: timeStampElement attribute is NULL,Failed to Create TimeStamp Element");
				return false;
			}
			dtmItemElement.Add(timeStampElement);
			bStatus = AddAttribute("fdt:time", timeStamp, timeStampElement);
			if (!bStatus)
			{
				Log.Error("SingleDeviceWriteResponse::AddDtmItemInfoWithError: Failed to add time attribute");
			}

            var qualityElement = CreateElement("Quality");
			if (qualityElement == null)
			{
				Log.Error("SingleDeviceWriteResponse::AddDtmItemInfoWithError: Failed to Create Quality attribute");
				return false;
			}
			dtmItemElement.Add(qualityElement);
			bStatus = AddAttribute("qualityBits", qualityBits, qualityElement);
			if (!bStatus)
			{
				Log.Error("SingleDeviceWriteResponse::AddDtmItemInfoWithError: Failed to add qualityBits attribute");
			}

            var itemErrorElement = CreateElement("ItemError");
			if (itemErrorElement == null)
			{
				Log.Error("SingleDeviceWriteResponse::AddDtmItemInfoWithError: ItemErrorElement attribute is NULL,Failed to Create ItemError Element");
				return false;
			}
			dtmItemElement.Add(itemErrorElement);

            // The description is stored as the itemErrorDescription attribute, not as element
            // text.
            var itemErrorDescElement = CreateElement("ItemErrorDescription");
			if (itemErrorDescElement == null)
			{
				Log.Error("SingleDeviceWriteResponse::AddDtmItemInfoWithError: itemErrorDescElement attribute is NULL,Failed to Create ItemErrorDescription Element");
				return false;
			}
			bStatus = AddAttribute("itemErrorDescription", errorDescription, itemErrorDescElement);
			if (!bStatus)
			{
				Log.Error("SingleDeviceWriteResponse::AddDtmItemInfoWithError: Failed to add itemErrorDescription attribute");
			}
			itemErrorElement.Add(itemErrorDescElement);

            // A missing DtmItemList returns false quietly, matching the other two Add methods.
            var dtmItemListElement = GetElement("DtmItemList");
			if (dtmItemListElement == null)
			{
				return false;
			}
			dtmItemListElement.Add(dtmItemElement);
			return true;
		}
	}
}
