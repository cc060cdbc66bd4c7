namespace SOLRELIO.Common
{
    // Consists of Constants related to UI Culture.
    public class UICultureConstants
    {
        public const string EngLangCode = "en-US";
        /// <summary>
        /// zh-CHS is the older .NET neutral culture name for Simplified Chinese.
        /// </summary>
        public const string ChineseLangCode = "zh-CHS";
        public const string SpanishLangCode = "es-ES";
        public const string ApplicationLangFileWithTwoSlash = "\\Application.lang";
    }
}
