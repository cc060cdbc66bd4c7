namespace Belreto.Lantavo.SEHAManager.MVC.Language
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Xml;

    public static class LanguageManager
    {
        public enum Language
        {
            Nothing,
            English,
            Italian,
        }

        public enum Message
        {
            Unknown,
            ExpectedBool,
            ExpectedNumber,
            ValueRangeFail,
            ExpectedDate,
            ExpectedTime,
            ValueNotFoundInList,
            ReadingObject,
            WritingObject,
            UnknowError,
            UnexpectedField,
            CommunicationError,
            WaitingForObject
        }

        private static Language m_LanguageID;
        private static XmlDocument m_XmlMessages;

        static LanguageManager()
        {
        }

        public static Language LanguageID
        {
            get => m_LanguageID;
            set
            {
                // The resource is only reloaded when the language really changes.
                if (value != m_LanguageID)
                {
                    m_LanguageID = value;
                    loadLanguage(m_LanguageID);
                }
            }
        }

        /// <summary>
        /// Needs LanguageID set first; until then m_XmlMessages is null. Each "%i" becomes
        /// param[i], so "%0" takes the first argument.
        /// </summary>
        public static string getString(Message idMessage, params string[] param)
        {
            string message = m_XmlMessages.SelectSingleNode("/TB_Message/LIST/ITEM[@id='" + ((int)idMessage).ToString() + "']").InnerText;
            for (int i = 0; i < param.Length; i++)
            {
                message = message.Replace("%" + i.ToString(), param[i]);
            }
            return message;
        }

        private static void loadLanguage(Language lang)
        {
            Assembly MyAssembly = Assembly.GetExecutingAssembly();
            // Resource name is the base name plus the language code, for example "Messages" + "it"
            // + ".xml".
            string resourceName = "Belreto.Lantavo.SEHAManager.MVC.Language.Messages" + getLangIdentifier(lang) + ".xml";
            m_XmlMessages = new XmlDocument();
            XmlReader reader = XmlReader.Create(new StreamReader(MyAssembly.GetManifestResourceStream(resourceName)));
            m_XmlMessages.Load(reader);
            reader.Close();
        }

        public static string getLangIdentifier(Language lang)
        {
            switch (lang)
            {
                case Language.English:
                    return "en";
                case Language.Italian:
                    return "it";
                default:
                    return "";
            }
        }
    }
}
