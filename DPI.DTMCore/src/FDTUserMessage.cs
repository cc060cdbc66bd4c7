/*
 * Reads and edits an FDTUserMessage XML document through the FdtXmlParser base. Each getter reads
 * one attribute of the FDTUserMessage element and each setter updates one. Getters log when the
 * attribute is missing or empty but still return that null or empty value. Setters return the
 * base's success flag and log on failure. SetMessageText appends a TextLine element carrying the
 * text, so the document must already be loaded and contain an FDTUserMessage element.
 */
using System.Xml.Linq;

namespace SOLRELIO.DTM
{
    public class FDTUserMessage : FdtXmlParser
    {
        public FDTUserMessage(string schemaPath)
            : base(schemaPath)
        {
        }

        public string GetTitle()
        {
            string title = null;

            // Returns the base result unchanged, so callers get null or empty text as well as the
            // logged error.
            title = GetAttribute("title", "FDTUserMessage");

            if (string.IsNullOrEmpty(title))
            {
                Log.Error("FDTUserMessage::GetTitle: Failed to get the title Attribute");
            }

            return title;
        }

        public bool SetTitle(string title)
        {
            bool retValue = false;

            retValue = UpdateAttribute("title", title, "FDTUserMessage");

            if (!retValue)
            {
                Log.Error("FDTUserMessage::SetTitle: Failed to Update the title Attribute");
            }

            return retValue;
        }

        public string GetMessageType()
        {
            string messageType = null;

            messageType = GetAttribute("messageType", "FDTUserMessage");

            if (string.IsNullOrEmpty(messageType))
            {
                Log.Error("FDTUserMessage::GetMessageType: Failed to get the messageType Attribute");
            }

            return messageType;
        }

        public bool SetMessageType(string messageType)
        {
            bool retValue = false;

            retValue = UpdateAttribute("messageType", messageType, "FDTUserMessage");

            if (!retValue)
            {
                Log.Error("FDTUserMessage::SetMessageType: Failed to Update the messageType Attribute");
            }

            return retValue;
        }

        public string GetMessageDefaultButton()
        {
            string messageDefault = null;

            // The default button is stored in the messageDefault attribute.
            messageDefault = GetAttribute("messageDefault", "FDTUserMessage");

            if (string.IsNullOrEmpty(messageDefault))
            {
                Log.Error("FDTUserMessage::GetMessageDefaultButton: Failed to get the messageDefault Attribute");
            }

            return messageDefault;
        }

        public bool SetMessageDefaultButton(string messageDefault)
        {
            bool retValue = false;

            retValue = UpdateAttribute("messageDefault", messageDefault, "FDTUserMessage");

            if (!retValue)
            {
                Log.Error("FDTUserMessage::SetMessageDefaultButton: Failed to Update the messageDefault Attribute");
            }

            return retValue;
        }

        public string GetMessageBoxButton()
        {
            string messageBoxButton = null;

            // Reads the messageButtons attribute, the same one SetMessageBoxButton writes.
            messageBoxButton = GetAttribute("messageButtons", "FDTUserMessage");

            if (string.IsNullOrEmpty(messageBoxButton))
            {
                Log.Error("FDTUserMessage::GetMessageBoxButton: Failed to get the messageButtons Attribute");
            }

            return messageBoxButton;
        }

        public bool SetMessageBoxButton(string messageButtons)
        {
            bool retValue = false;

            retValue = UpdateAttribute("messageButtons", messageButtons, "FDTUserMessage");

            if (!retValue)
            {
                Log.Error("FDTUserMessage::SetMessageBoxButton: Failed to Update the messageButtons Attribute");
            }

            return retValue;
        }

        public string GetResultMessage()
        {
            string messageResult = null;
            messageResult = GetAttribute("resultMessage", "FDTUserMessage");

            if (string.IsNullOrEmpty(messageResult))
            {
                Log.Error("FDTUserMessage::GetResultMessage: Failed to get the resultMessage Attribute");
            }

            return messageResult;
        }

        public bool SetMessageText(string messageText)
        {
            bool retValue = false;
            XElement textLineElement = CreateElement("TextLine");
            // If the TextLine element cannot be created, the method returns false without logging
            // and the document is unchanged.
            if (textLineElement == null)
            {
                return retValue;
            }

            // A failed attribute add is logged, but the element is still attached below and false
            // is returned.
            retValue = AddAttribute("fdt:string", messageText, textLineElement);

            if (!retValue)
            {
                Log.Error("FDTUserMessage::SetMessageText: Failed to Add the fdt:string Attribute");
            }

            XElement userMessageElement = GetElement("FDTUserMessage");

            if (userMessageElement == null)
            {
                // Without an FDTUserMessage element the new TextLine is discarded and the document
                // is unchanged.
                return false;
            }

            // Each call appends another TextLine rather than replacing an earlier one, so two
            // calls leave two lines of text.
            userMessageElement.Add(textLineElement);
            return retValue;
        }
    }
}
