/*
 * Declares a serializable error entry made of a code, a classification, an application error code
 * and a message ID, each read through a ConfigXMLField-tagged auto-property.
 */
namespace SOLRELIO.Common
{
    using System;

    using SOLRELIO.Configuration;

    [Serializable]
    public class ErrorDefinition : ElementDefinition
    {
        /// <summary>
        /// Code is an unsigned int while AppErrorCode is a signed int, so they cover different
        /// value ranges.
        /// </summary>
        [ConfigXMLField("code")]
        public uint Code
        {
            get;
            set;
        }

        [ConfigXMLField("classification")]
        public string Classification
        {
            get;
            set;
        }

        [ConfigXMLField("appErrorCode")]
        public int AppErrorCode
        {
            get;
            set;
        }

        [ConfigXMLField("messageID")]
        public string MessageID
        {
            get;
            set;
        }
    }
}
